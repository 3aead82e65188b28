/*
 * Lists trench calculations in a register grid and opens one selected calculation in
 * TrenchCalculatorDialog for editing. Every filter the grid gets, at Init and in selection mode,
 * passes through CreateFilter. CreateFilter adds a condition hiding rows coded "<Previous Trench>"
 * and one requiring a null CostItemUID, unless the filter already has them. A static
 * metric-display event triggers a grid recalc. TrenchNameDialog prefills a name box and returns
 * its edited text.
 */
#region Using Directives

using System.Windows.Forms;

using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors;

using TalvoNix;
using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;
using System.Collections;

#endregion Using Directives

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Summary description for TrenchCalculatorRegisterDialog.
	/// </summary>
	public class TrenchCalculatorRegisterDialog : StandardRegisterDialog
	{
		#region Construction
		public TrenchCalculatorRegisterDialog() : base()
		{
			TrenchCalcFactory.IsMetricDisplayChanged += new System.EventHandler(HandleIsMetricDisplayChanged);
		}

		#endregion Construction
		#region Clean Up
		protected override void Dispose( bool disposing )
		{
			// A fresh delegate with the same target and method removes the one added in the
			// constructor. Without this, the static event would keep the disposed dialog
			// referenced and still recalc its grid.
			TrenchCalcFactory.IsMetricDisplayChanged -= new System.EventHandler(HandleIsMetricDisplayChanged);

			base.Dispose( disposing );
		}

		#endregion Clean Up
		#region Implementation
		public override void Init(Job job, BusinessObjectFactory factory)
		{
			base.Init (job, factory);

			// Opening rows from the register is routed here, so a trench calc is edited in its own
			// dialog.
			mRegisterController.OpenBusinessObjectsRequest += new RegisterController.OpenBusinessObjectsRequestEventHandler(HandleOpenBusinessObjectsRequest);

			//Filter by none and put a blank record in
			gridControl.PrimaryView.HiddenFilter = CreateFilter(null);
		}

		private void HandleIsMetricDisplayChanged(object sender, System.EventArgs e)
		{
			gridControl.Recalc(false);
		}

		public override void ActivateSelectionMode(bool allowMultiSelect, Filter filter)
		{
			// The caller's filter object itself receives the added conditions; a null filter
			// becomes a new Filter.
			base.ActivateSelectionMode(allowMultiSelect, CreateFilter(filter));
		}

		private Filter CreateFilter(Filter filter)
		{
			if (filter == null)
			{
				filter = new Filter();
			}

			bool needsBlankTrench = true;
			bool needsNoneTrench = true;
			// The scan stops once both conditions are found, and entries that are not a Condition
			// are skipped.
			for (int i = 0; (needsNoneTrench || needsBlankTrench) && i < filter.Conditions.Count; i++)
			{
				Condition condition = filter.Conditions[i] as Condition;

				if (condition != null)
				{
					if (condition.FieldName == "Code" 
						&& condition.OpType == Condition.OperatorType.NOT_EQUAL 
						&& string.Compare("<Previous Trench>", (string)condition.FilterValue, true) == 0)
					{
						needsNoneTrench = false;
					}
					else if (condition.FieldName == "CostItemUID" 
							&& condition.OpType == Condition.OperatorType.EQUAL)
					{
						// A CostItemUID equality with any value keeps the caller's condition and
						// suppresses the null one.
						needsBlankTrench = false;
					}
				}
			}

			if (needsNoneTrench)
			{
				filter.AddCondition("Code", Condition.OperatorType.NOT_EQUAL, "<Previous Trench>");
			}

			if (needsBlankTrench)
			{
				filter.AddCondition("CostItemUID", Condition.OperatorType.EQUAL, null);
			}

			return filter;
		}

		private void HandleOpenBusinessObjectsRequest(object sender, ArrayList businessObjects, bool isNew)
		{
			if (businessObjects != null)
			{
				// Both zero and several selected rows show the error; only a single row is edited.
				if (businessObjects.Count != 1)
				{
					ErrorHandler.Instance.ShowError(UIContent.TrenchCalculatorRegisterDialogErrorMultiEdit, "");
				}
				else
				{
					using (TrenchCalculatorDialog dialog = new TrenchCalculatorDialog())
					{
						dialog.Init((TrenchCalc)businessObjects[0], isNew);
						dialog.ShowDialog(this);
					} //dispose of dialog
				}
			}
		}
		
		#endregion Implementation
	}

	/// <summary>
	/// Summary description for TrenchNameDialog.
	/// </summary>
	public class TrenchNameDialog : TrenchNameForm
	{
		#region Construction
		public TrenchNameDialog(string currentName)
		{
			this.txtName.Text = currentName;
			this.txtName.Focus();
		}

		#endregion Construction
		#region Properties
		public string TrenchName
		{
			get
			{
				return this.txtName.Text;
			}
		}

		#endregion Properties
	}
}
