/*
 * Holds the state of the cost item record dialog, a form built on CostItemRecordForm that also
 * takes the record, cost-change, quote and navigation interfaces. The part shown declares fields
 * only: controllers for related dialogs, registers, allocation, benchmark charts and cost category
 * breakdowns, two data tables, one job and a job array, event handler delegates, node images, mode
 * flags and preference key strings.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using TalvoNix.UserInterface;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid;
using DevExpress.Data;

using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.JobServices;
namespace TalvoNix.CostItemServices.GUI
{
	public partial class CostItemDialog : CostItemRecordForm, IRecordDialog, ICostChangedHandler, IQuoteableRecordDialog, INavigableRecord
	{
		#region Fields

		/// <summary>
		/// Four separate RecordDialogController fields are kept, so the dialog's own controller and
		/// the superior, top-level and employment setup controllers can each be held at the same
		/// time.
		/// </summary>
		private ProductionControlHelper mProductionControlHelper;
		private RecordDialogController mDialogController;
		private RecordDialogController mSuperiorDialogController;
		private RecordDialogController mTopLevelDialogController;
		private RegisterController mEmploymentRegisterController;
		private RegisterController mRelationRegisterController;
		private CostItemAllocationController mAllocationController;
		private BenchmarkServices.BenchmarkChartController mBenchmarkChartController;
		private DataTable mCostSummaryTable;
		private DataTable mPlugTable;
		/// <summary>
		/// A single job and an array of jobs are both declared, and nothing here links one to the
		/// other.
		/// </summary>
		private Job mJob;
		private Job[] mJobArray;
		private RecordDialogController mEmploymentSetupController;
		private CostCategoryTreeController mResourceBreakdownController;
		#endregion Fields

		/// <summary>
		/// Each handler is stored in a field of its delegate type, so one created instance can be
		/// reached again later instead of a new one being built at each use.
		/// </summary>
		private BusinessObjectFactory.BusinessObjectsChangedEventHandler mCostItemsChangedHandler;
		private BusinessObjectFactory.BusinessObjectsChangedEventHandler mEmploymentsChangedHandler;
		private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mCurrenciesUpdatedHandler;
		private EventHandler mBusinessObjectsSetHandler;
		private EventHandler mCostsUpdatedHandler;
		private GetNodeDisplayValueEventHandler mNodeDisplayHandler;
		private GetCustomNodeCellStyleEventHandler mCellStyleHandler;
		private DevExpress.XtraTreeList.CellValueChangedEventHandler mCellValueChangedHandler;
		private FocusedNodeChangedEventHandler mFocusedNodeChangedHandler;
		private DevExpress.Data.SelectionChangedEventHandler mSelectionChangedHandler;
		private FocusedRowChangedEventHandler mFocusedRowChangedHandler;
		private EventHandler mLookUpEditGotFocusHandler;
		private EventHandler mFormAboutToCloseHandler;
		private EventHandler<CurrentDisplayCurrencyChangedEventArgs> mCurrentDisplayCurrencyChangedHandler;
		private EventHandler<UnitOfMeasureViewModeUpdatedEventArgs> mUnitOfMeasureViewModeUpdatedHandler;
		private InputController.InputControlEventHandler mInputControlEventHandler;
		private InputController.InputStatusEventHandler mInputStatusChangedEventHandler;

		[NonDisposable(SetToNull = true)]
		private GridViewEx mDetailView;
		private RepositoryItemCheckEdit repositoryItemIndicator;

		private Image mImageSuperior;
		private Image mImageLeaf;

		/// <summary>
		/// These three flags are independent fields, and nothing here stops more than one from
		/// being true at once.
		/// </summary>
		private bool mIsSuperior;
		private bool mIsMultiselect;
		private bool mIsMergePreview;

        /// <summary>
        /// The text of each constant is the key itself, so renaming a constant leaves the key
        /// unchanged, but editing its string value gives a different key.
        /// </summary>
        private const string UserPrefEmploymentDeltaInfoVisible = "CostItemRecordEmploymentDeltaInfoVisible";
        private const string UserPrefCostItemDeltaInfoVisible = "CostItemRecordCostItemDeltaInfoVisible";
		private const string UserPrefViewBillling = "CostItemRecordViewBillling";
		private BillingInfoDrivers mActivePlugBillingRateDriver;

        #region -- ManHourBubbleHelp --

        private BubbleHelp mManHourFactorsBubbleHelp;

        #endregion
    }
}
