#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows.Forms;
using System.Configuration;
using System.ComponentModel;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

using TalvoNix.CostItemServices;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices.Common;
using TalvoNix.PayItemServices.ImportExport.GUI;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;

#endregion

namespace TalvoNix.PayItemServices.ImportExport
{
	#region BidWizard class

	/// <summary>
	/// Bid Wizard.
	/// </summary>
	public class BidWizard
	{
		#region WizardType enum

		/// <summary>
		/// Bid Wizard Type.
		/// </summary>
		public enum WizardType
		{
			/// <summary>
			/// Special configuration code that indicates any wizard type besides Any.
			/// </summary>
			Any,

			//
			//  New Job: create a job with the specified code.  Then perform a wizard
			//  on the newly created job.
			//

			NewJob,

			//
			//  Existing Job: perform the selected wizard on the destination job.
			//

			ExistingJob
		}

		#endregion

		#region WizardSubType enum

		/// <summary>
		/// Bid Wizard Sub-Type.
		/// </summary>
		public enum WizardSubType
		{
			/// <summary>
			/// Special configuration code that indicates any wizard subtype besides Any.
			/// </summary>
			Any,

			//
			//  Copy Pay Items
			//
			//  New Job: copy the pay items from a job and reproduce cost items.
			//	Existing Job: add pay items to a job and reproduce cost items.
			//

			CopyPayItems,

			//
			//  Copy Cost Items
			//
			//  New Job: copy the pay items from a job and reproduce cost items.
			//	Existing Job: copy cost items from a job into a job with pay items.
			//

			CopyCostItems,

			//
			//  Add Cost Items To Sub
			//
			//  New Job: not available.
			//	Existing Job: add cost item details from a job into a job with pay items.
			//

			AddCostItems,

			//
			//  Replace Cost Items
			//
			//  New Job: not available.
			//	Existing Job that maintains its CBS structure: replace its cost items with those of a job.
			//

			ReplaceCostItems
		}

		#endregion

		public static readonly BidWizard Instance = new BidWizard();

		#region MatchOption enum

		
		/// <summary>
		/// Matching options for pay items.
		/// </summary>
		[Flags]
		public enum MatchOption
		{
			None = 0x0,

			LineID = 0x1,
			
			PayItemID = 0x2,
			
			Description = 0x4,
			
			UnitOfMeasure = 0x8
		}

		#endregion

		#region PayItemImportInfoSorter class

		
		internal class PayItemImportInfoSorter : IComparer
		{
			private PayItemImportInfoSorter()
			{
			}

			#region IComparer Members

			public int Compare( object x, object y )
			{
				BidWizardPayItemImportInfo xItem = (BidWizardPayItemImportInfo)x;
				BidWizardPayItemImportInfo yItem = (BidWizardPayItemImportInfo)y;
				// A null HiddenSort on x is treated as empty. A null on y relies on
				// string.CompareTo placing null before any string.
				return ( xItem.HiddenSort ?? string.Empty ).CompareTo( yItem.HiddenSort );
			}

			#endregion

            public static PayItemImportInfoSorter Instance = new PayItemImportInfoSorter();
		}

		#endregion

		#region CostItemImportInfoSorter class

		
		internal class CostItemImportInfoSorter : IComparer
		{
			private CostItemImportInfoSorter()
			{
			}

			#region IComparer Members

			public int Compare( object x, object y )
			{
				BidWizardCostItemImportInfo xItem = (BidWizardCostItemImportInfo)x;
				BidWizardCostItemImportInfo yItem = (BidWizardCostItemImportInfo)y;
				return string.Compare( xItem.HiddenSort, yItem.HiddenSort );
			}

			#endregion

            public static CostItemImportInfoSorter Instance = new CostItemImportInfoSorter();
		}

		#endregion

		#region WizardNavigation enum

		
		private enum WizardNavigation
		{
			None,
			Cancel,
			Back,
			Next,
		}

		#endregion

		#region Private Class Members

		private static readonly Hashtable mFormTypesByWizardType = new Hashtable();

		private BidWizardOptions mOptions;
		private BidWizardOptions mSavedOptions;

		private EventHandler mBackHandler;
		private EventHandler mNextHandler;
		private EventHandler mCancelHandler;
		private CancelEventHandler mClosingHandler;

		private WizardNavigation mNavigation = WizardNavigation.None;
		private HDBaseForm mMainDialog;
		private HDBaseForm mRegisterDialog;
		private BusinessObject mFocusedObject = null;
		private static StringBuilder mTaskNotesBuilder = new StringBuilder();

		#endregion
		
		#region BidWizard()

		/// <summary>
		/// Initializes a new instance of the Bid Wizard class.
		/// </summary>
		public BidWizard()
		{
			mBackHandler = new EventHandler( HandleBack );
			mNextHandler = new EventHandler( HandleNext );
			mCancelHandler = new EventHandler( HandleCancel );
			mClosingHandler = new CancelEventHandler( HandleClosing );
		}

		static BidWizard()
		{
			//
			//  New Job: Copy Pay Items
			//

			ArrayList list1 = new ArrayList();
			list1.Add( typeof( BidWizardStartNextDialog ) );
			list1.Add( typeof( BidWizardPayAndCostItemDialog ) );
			list1.Add( typeof( BidWizardFoundationDataDialog ) );
			list1.Add( typeof( BidWizardPayItemDialog ) );

			//
			//  New Job: Copy Cost Items
			//

			ArrayList list2 = new ArrayList();
			list2.Add( typeof( BidWizardStartNextDialog ) );
			list2.Add( typeof( BidWizardFoundationDataDialog ) );
			list2.Add( typeof( BidWizardCopyCostItemDialog ) );

			Hashtable wizardSubTypeToFormType = new Hashtable();
			wizardSubTypeToFormType.Add( WizardSubType.CopyPayItems, list1 );
			wizardSubTypeToFormType.Add( WizardSubType.CopyCostItems, list2 );

			//
			//  Existing Job: Copy Pay Items
			//

			list1 = new ArrayList();
			list1.Add( typeof( BidWizardStartNextDialog ) );
			list1.Add( typeof( BidWizardPayAndCostItemDialog ) );
			list1.Add( typeof( BidWizardPayItemDialog ) );

			//
			//  Existing Job: Copy Cost Items
			//

			list2 = new ArrayList();
			list2.Add( typeof( BidWizardStartNextDialog ) );
			list2.Add( typeof( BidWizardCopyCostItemDialog ) );

			//
			//  Existing Job: Add Cost Items To Sub
			//

			ArrayList list3 = new ArrayList();
			list3.Add( typeof( BidWizardStartNextDialog ) );
			list3.Add( typeof( BidWizardCostItemDialog ) );

			Hashtable wizardSubTypeToFormType2 = new Hashtable();
			wizardSubTypeToFormType2.Add( WizardSubType.CopyPayItems, list1 );
			wizardSubTypeToFormType2.Add( WizardSubType.CopyCostItems, list2 );
			wizardSubTypeToFormType2.Add( WizardSubType.AddCostItems, list3 );

			//
			//  The ArrayList contains the sequence of forms for each wizard sub type.
			//

			mFormTypesByWizardType.Add( WizardType.NewJob, wizardSubTypeToFormType );
			mFormTypesByWizardType.Add( WizardType.ExistingJob, wizardSubTypeToFormType2 );
		}
		
		#endregion

		#region RunWizard(HDBaseForm, Job, WizardType, WizardSubType, params object[])

		/// <summary>
		/// Runs the Bid Wizard.
		/// </summary>
		public void RunWizard(
			HDBaseForm callingDialog,
			Job job,
			WizardType wizardType, 
			WizardSubType wizardSubType,
			params object[] optionalParameters )
        {
			//
			//  Determine the collaboration of registration form and main form.
			//
                     
			if ( callingDialog is IMainDialog )
			{
				mMainDialog = callingDialog;
				mRegisterDialog = null;
			}
			else
			{
				mMainDialog = (HDBaseForm)callingDialog.FindMainDialog();
				mRegisterDialog = callingDialog;
			}

			//
			//  Prepare the instance for the wizard.
			//

			if ( !PrepareForBidWizard() )
			{
				return;
			}
			
			// Each run starts from a copy of the options saved by the last Finish call, so earlier
			// choices show up as defaults.
			mOptions = new BidWizardOptions( mSavedOptions );
			mOptions.StartWizardType = wizardType;
            mOptions.OptionalParameters = optionalParameters;
			if ( job != null )
			{
				mOptions.DestinationJobCode = job.Code;
			}

			//
			//  Begin wizard logic.
			//

			if ( wizardType == WizardType.Any )
			{
				//
				//  Set the wizard type in the options to NewJob. Go to the start dialog.
				//

                mOptions.WizardType = WizardType.NewJob;
				mOptions.WizardSubType = WizardSubType.Any;
				SetCurrentForm( typeof( BidWizardStartDialog ) );
			}
			else
			{	
				//
				//  Set the wizard type.
				//

				mOptions.WizardType = wizardType;
				
				// When the destination's original budget is established, CopyPayItems is replaced
				// by CopyCostItems, because pay items cannot be added there.
				if ( wizardSubType == WizardSubType.Any )
				{
					//
					//  If the destination is an existing job with an original budget established,
					//  use the CopyCostItems wizard sub type.  Otherwise, use the CopyPayItems
					//  wizard sub type.
					//
					
					if ( mOptions.WizardType == WizardType.ExistingJob &&
						 Job.GetIsOriginalBudgetEstablished( mOptions.DestinationJobCode ) )
					{
						mOptions.WizardSubType = WizardSubType.CopyCostItems;
					}
					else
					{
						mOptions.WizardSubType = WizardSubType.CopyPayItems;
					}

					//
					//  Go to the first form in the sequence.
					//
					
					SetCurrentForm( typeof( BidWizardStartNextDialog ) );
				}
				else
				{
					//
					//  If the destination is an existing job with an original budget established,
					//  upgrade CopyPayItems to CopyCostItems.
					//
					
					if ( wizardSubType == WizardSubType.CopyPayItems &&
						 mOptions.WizardType == WizardType.ExistingJob &&
						 Job.GetIsOriginalBudgetEstablished( mOptions.DestinationJobCode ) )
					{
						wizardSubType = WizardSubType.CopyCostItems;
					}
					
					//
					//	CopyCostItems Wizard Sub Type has to activate the step to reproduce cost items
					//	automatically.
					//
					
					if ( wizardSubType == WizardSubType.CopyCostItems )
					{
						mOptions.ReproduceCostItems = true;
					}
					
					//
					//  Set the wizard sub type in the options to the wizard sub type and
					//  skip to the second form in the sequence.
					//
					
					mOptions.WizardSubType = wizardSubType;
					// Index 1 skips BidWizardStartNextDialog, the first entry in every sequence.
					SetCurrentForm( 1 );
				}
			}
        }

		#endregion

		#region PrepareForBidWizard()

		
		private bool PrepareForBidWizard()
		{
			mFocusedObject = null;

			if ( mRegisterDialog != null )
			{
				if ( !mRegisterDialog.RecurseCloseEditors() )
				{
					return false;
				}

				SelectionRegister register = mRegisterDialog as SelectionRegister;
				if (register != null)
				{
					GridViewEx gridView = register.GridView;
					if (gridView != null)
					{
						int rowHandle = gridView.FocusedRowHandle;
						// The focused row is remembered only when it is valid and visible. After
						// the wizard it is selected again, unless it has since been deleted or
						// disposed.
						if (gridView.IsValidRowHandle(rowHandle) && gridView.IsRowVisible(rowHandle) != RowVisibleState.Hidden)
						{
							mFocusedObject = gridView.GetRow(rowHandle) as BusinessObject;
						}
					}
				}
			}

			return true;
		}

		#endregion
	
		#region HandleExistingJobBidWizardComplete( HDBaseForm registerDialog, BusinessObject focusedObject )

		
		private static void HandleExistingJobBidWizardComplete( HDBaseForm registerDialog, BusinessObject focusedObject )
		{
			if ( focusedObject != null &&
				 !focusedObject.IsDisposed &&
				 !focusedObject.IsDeleted )
			{
				if ( registerDialog != null && !registerDialog.IsDisposed )
				{
					SelectionRegister register = (SelectionRegister)registerDialog;
					GridViewEx gridView = register.GridView;
					if (gridView != null)
					{
						gridView.GridControlEx.SelectRowByKey(gridView, focusedObject);
					}
				}
			}
		}

		#endregion

		#region GetFormTypes

		private ArrayList GetFormTypes()
		{
			// This returns null for a type or subtype with no sequence, such as NewJob with
			// AddCostItems. SetCurrentForm and Navigate then close the session.
			return (ArrayList)((Hashtable)mFormTypesByWizardType[mOptions.WizardType])[mOptions.WizardSubType];
		}

		#endregion

		#region SetCurrentForm( int step )

		/// <summary>
		/// A negative step goes back to the type chooser. A step past the end wraps around to the
		/// first form.
		/// </summary>
		private void SetCurrentForm( int step )
		{
			//
			//  If the index is out of bounds, set the form to the start form.
			//

			if ( step < 0 )
			{
				SetCurrentForm( typeof( BidWizardStartDialog ) );
			}
			else
			{
				//
				//  If the form index is out of the current sequence's range, Set the index
				//  to 0.
				//

				ArrayList formTypes = GetFormTypes();
				if (formTypes != null)
				{
					if (step >= formTypes.Count)
					{
						step = 0;
					}
					SetCurrentForm((System.Type)formTypes[step]);
				}
			}
		}

		#endregion

		#region SetCurrentForm( Type type )

		
		/// <summary>
		/// The dialogs nest: navigating opens the next form before this call returns. The call
		/// stack grows with each step and unwinds only when the wizard ends.
		/// </summary>
		private void SetCurrentForm( Type type )
		{
			mNavigation = WizardNavigation.None;

			//
			//  Using the form type, create, initialize and show the dialog.
			//

			using ( BidWizardForm form = (BidWizardForm)Activator.CreateInstance( type ) )
			{
				//
				//  Wire the navigation buttons.
				//

				form.NavigateBack += mBackHandler;
				form.NavigateNext += mNextHandler;
				form.NavigateCancel += mCancelHandler;
				
				//
				//  Update the form.
				//

				UpdateForm( form );
				
				//
				//  Show the form.
				//

				form.ShowDialog( mRegisterDialog ?? mMainDialog );

				//
				//  Unwire the navigation buttons.
				//
				
				form.NavigateBack -= mBackHandler;
				form.NavigateNext -= mNextHandler;
				form.NavigateCancel -= mCancelHandler;
			}

			//
			//  Determine the navigation based on  navigation buttons clicked.
			//

			Navigate( type );
		}

		#endregion

		#region Navigate( Type fromType )

		
		private void Navigate( Type fromType )
		{
			ArrayList formTypes = GetFormTypes();

			if (formTypes != null)
			{
				int index = formTypes.IndexOf(fromType);

				switch ( mNavigation )
				{
					case WizardNavigation.Cancel:
						{
							//
							//  Bid wizard cancelled.
							//

							DisposeSession();
							break;
						}

					case WizardNavigation.Back:
						{
							//
							//  Show the previous form.
							//

							SetCurrentForm(index - 1);
							break;
						}

					case WizardNavigation.Next:
						{
							if (index < formTypes.Count - 1)
							{
								//
								//  Show the next form.
								//

								SetCurrentForm(index + 1);
							}
							else
							{
								//
								//  End of wizard.
								//

								if (!Finish())
								{
									// A failed Finish shows the last form again, so the user can
									// change the entries and retry.
									SetCurrentForm(fromType);
								}
							}
							break;
						}
				}
			}
			else
			{
				DisposeSession();
			}
		}

		#endregion

		#region HandleBack( object sender, EventArgs e )

		private void HandleBack( object sender, EventArgs e )
		{
			mNavigation = WizardNavigation.Back;

			BidWizardForm form = (BidWizardForm)((Control)sender).FindForm();

			form.RecurseCloseEditors();

			form.StoreEntries();
			form.Close();
		}

		#endregion

		#region HandleNext( object sender, EventArgs e )

		
		/// <summary>
		/// Invalid entries leave the form open and the navigation unchanged.
		/// </summary>
		private void HandleNext( object sender, EventArgs e )
		{
			BidWizardForm form = (BidWizardForm)((Control)sender).FindForm();

			if ( !form.ValidateEntries() )
			{
				return;
			}

			mNavigation = WizardNavigation.Next;

            form.RecurseCloseEditors();

			form.StoreEntries();
			form.Close();
		}

		#endregion

		#region HandleCancel( object sender, EventArgs e )

		
		private void HandleCancel( object sender, EventArgs e )
		{
			mNavigation = WizardNavigation.Cancel;

			((Control)sender).FindForm().Close();
		}

		#endregion
		
		#region HandleClosing( object sender, CancelEventArgs e )

		
		/// <summary>
		/// Closing the form any other way, such as with the window's close button, counts as
		/// Cancel.
		/// </summary>
		private void HandleClosing( object sender, CancelEventArgs e )
		{
            if ( mNavigation == WizardNavigation.None )
			{
				mNavigation = WizardNavigation.Cancel;
			}
		}

		#endregion

		#region UpdateForm( ... )

		
		private void UpdateForm( BidWizardForm form )
		{
			int numSteps = 0;
			int currentStep = 0;

			ArrayList formTypes = GetFormTypes();
			// When there is no sequence, the counts fall back to a single step. A wizard started
			// without a type adds the start dialog, so for example step 2 of 4 becomes step 3 of
			// 5.
			numSteps = formTypes?.Count ?? 1;
			currentStep = ( formTypes?.IndexOf( form.GetType() ) ?? 0) + 1;

			if ( !( form is BidWizardStartDialog )
                && ( mOptions.StartWizardType == WizardType.Any ) )
			{
				currentStep += 1;
				numSteps += 1;
			}
			
			string text = "";

			if ( currentStep > 0 )
			{
				if ( numSteps > 1
					&& numSteps >= currentStep )
				{
					text += String.Format(UIContent.LabelTextBidWizardStepXofY, currentStep, numSteps );
				}
				else
				{
					text += String.Format(UIContent.LabelTextBidWizardCurrentStep, currentStep );
				}
			}
			
			switch ( form.GetType().Name )
			{
				case "BidWizardCopyCostItemDialog":
					if ( text.Length > 0 )
					{
						text += ": ";
					}
					text += UIContent.LabelTextInstructionBidWizardCopyCostItemForm;
					break;
				
				case "BidWizardCostItemDialog":
					if ( text.Length > 0 )
					{
						text += ": ";
					}
					text += UIContent.LabelTextInstructionBidWizardCostItemForm;
					break;

				case "BidWizardFoundationDataDialog":
					if ( text.Length > 0 )
					{
						text += ": ";
					}
					text += UIContent.LabelTextInstructionBidWizardFoundationDataForm;
					break;
				
				case "BidWizardPayAndCostItemDialog":
					if ( text.Length > 0 )
					{
						text += ": ";
					}
					text += UIContent.LabelTextInstructionBidWizardPayAndCostItemForm;
					break;
				
				case "BidWizardPayItemDialog":
					if ( text.Length > 0 )
					{
						text += ": ";
					}
					text += UIContent.LabelTextInstructionBidWizardPayItemForm;
					break;
				
				case "BidWizardStartNextDialog":
					if ( text.Length > 0 )
					{
						text += ": ";
					}
					text += UIContent.LabelTextInstructionBidWizardStartNextForm;
					break;
				
				case "BidWizardMatchOptionsDialog":
				case "BidWizardCostItemSelectionDialog":
					break;
				
				case "BidWizardStartDialog":
				case "BidWizardForm":
				default:
					if ( text.Length > 0 )
					{
						text += ": ";
					}
					text += UIContent.LabelTextInstructionBidWizardForm;
					break;
			}

			form.lblStepInstructions.Text = text;

			if ( numSteps > 1
				&& currentStep >= numSteps )
			{
				form.btnNext.Text = UIContent.BidWizardButtonTextFinish;
			}
			else
			{
				form.btnNext.Text = UIContent.BidWizardButtonTextNext;
			}

			// Back is disabled on the first step.
			form.btnBack.Enabled = currentStep > 1;
		}

		#endregion
		
		#region Options

        internal BidWizardOptions Options
		{
			get { return mOptions; }
		}

		#endregion
		
		#region DisposeSession()

		private void DisposeSession()
		{
			// The large selection lists are dropped, but the other options are kept for the next
			// run.
			mOptions.PayItemsToImport = null;
			mOptions.CostItemsToImportByJobCode = null;
			mOptions.CostItemsToSub = null;

			mMainDialog = null;
			mRegisterDialog = null;
			mFocusedObject = null;
		}

		#endregion
		
		#region Finish()

		
		private bool Finish()
		{
			bool success = false;

			// The options are saved before the work runs, so the next run offers them again even
			// if this one fails.
			mSavedOptions = mOptions;

            if ( mOptions.WizardType == WizardType.NewJob )
			{
				//
				//  New Job
				//

				success = CreateNewJob();
			}
			else
			{
				//
				//  Existing Job
				//

				if ( mOptions.WizardSubType == WizardSubType.CopyPayItems )
				{
					//
					//  Copy Pay Items
					//

					success = ImportPayItems();
				}
				else if ( mOptions.WizardSubType == WizardSubType.CopyCostItems )
				{
					//
					//  Copy Cost Items
					//

					success = CopyCostItems();
				}
				else if ( mOptions.WizardSubType == WizardSubType.AddCostItems )
				{
					//
					//  Add Bids And Details To Cost Items
					//

					success = AddSubsToCostItems();
				}

				//
				//  Reselect the entry in the register that was selected before the wizard.
				//

				GuiThreadInvoker.BeginInvoke( new Action<HDBaseForm, BusinessObject>( HandleExistingJobBidWizardComplete ), mRegisterDialog, mFocusedObject );
			}

			if ( success )
			{
				DisposeSession();
			}

			return success;
		}

		#endregion
		
		#region CreateNewJob()

		
		private bool CreateNewJob()
		{
            // Jobs that were not loaded before are closed in finally, whether or not the wizard
            // succeeds; the new job and library jobs are not closed.
            ArrayList oldJobs = new ArrayList( JobFactory.GetFactory().GetLoadedJobs() );
            Job newJob = null;
			bool success = false;

			ISpreadsheetLinkIntegrator spreadsheetLinkProvider = JobFactory.GetFactory().SpreadsheetLinkProvider;

			try
			{
				//
				//  Load the source jobs. Do not load the cost item sources because
				//  reproducing cost items is handled later.
				//

				if ( LoadSourceJobsForNewJob() )
				{
					//
					//  Indicate that we are creating new job, so the Workbook Linked event
					//	will be supressed.
					//
					if ( this.mOptions.CopySourceJobWorkbook )
					{
						// The flag is reset after a workbook is copied, and in any case when this
						// method ends.
						spreadsheetLinkProvider.IsCreatingNewJob = true;
					}

					//
					//  Create the new job with Fdata from the source job for Properties.
					//

					try
					{
						// The job is created with the null currency check off, because the
						// currency is copied in only later, in PopulateNewJob.
						UnitConversionServices.CurrencyFactory.IgnoreNullCurrencyCheck = true;
						newJob = JobFactory.GetFactory().CreateJob( mOptions.NewJobCode, JobFactory.LibraryJob, true, false, true, mOptions.AutoUpdateJobToConnectedAnalytics );
					}
					finally
					{
						UnitConversionServices.CurrencyFactory.IgnoreNullCurrencyCheck = false;
					}

					if ( newJob != null )
					{
						if ( this.mOptions.CopySourceJobWorkbook )
						{
							//
							//  Copy the Job Workbook from the selected Source Job to the New Job
							//	before updating the job data from the linked worksheet so that
							//	the newly copied Workbook will update the destination Pay Items.
							//
							if ( spreadsheetLinkProvider.WorkbookExists( Instance.Options.ReproduceCostItems ? Instance.Options.SourceJobCodeCostItems : Instance.Options.SourceJobCodePayItems ) )
							{
								spreadsheetLinkProvider.CopyJobWorkbook( ( Instance.Options.ReproduceCostItems ? Instance.Options.SourceJobCodeCostItems : Instance.Options.SourceJobCodePayItems ), newJob );
								//
								//  Indicate that we are done creating new job and return back to normal.
								//
								spreadsheetLinkProvider.IsCreatingNewJob = false;
							}

						}

						//
						//  Verify success.
						//

                        var result = (Dictionary<Guid, Guid>)BusinessObjectRequestManager.RequestLocalWork(null, typeof(BidWizard), true, "PopulateNewJob", null, newJob);
						if ( result != null )
						{
							//
							//  Remember the cost item mapping.
							//

                            mOptions.ReproducedCostItemUidMap = result;

							success = true;

							//
							//  Copy the pay items and cost items.
							//

							if ( mOptions.WizardSubType == WizardSubType.CopyPayItems )
							{
								//
								//  Copy the pay items.
								//

								success = ImportPayItems();
							}
							else if ( mOptions.WizardSubType == WizardSubType.CopyCostItems )
							{
								//
								//  Copy cost items.
								//

								success = CopyCostItems();
							}

							if ( success )
							{
								//
								//  Save the job.
								//

								newJob.Save( true );

								//
								//  Refresh the Job attributes now that the Job has been Saved.
								//
								newJob.RefreshJobPropertiesForNetwork();

								//
								//  Update the job data in the new Job from the linked worksheet.
								//	This is done after the job has been saved.
								//
								if ( this.mOptions.CopySourceJobWorkbook )
								{
									// This runs after Save, so the copied workbook updates the pay
									// items that now exist.
									spreadsheetLinkProvider.UpdateTalvoNixFromExcel( newJob );
								}

								if ( spreadsheetLinkProvider.IsVisible( newJob ) )
								{
									//
									//  Show the workbook of the new job.
									//

									spreadsheetLinkProvider.ShowWorkbook( newJob, false );
								}
							}
						}
					}
				}
			}
			catch( Exception exception )
			{
				success = false;
                UtilityServices.Configuration.LogManager.Log( exception );
				throw;
			}
			finally
			{
                mOptions.ReproducedCostItemUidMap = null;

				if ( this.mOptions.CopySourceJobWorkbook )
				{
					spreadsheetLinkProvider.IsCreatingNewJob = false;
				}

				// A failure or exception deletes the new job. A failure to delete is logged and
				// swallowed, so the original exception still reaches the caller.
				if ( !success )
				{
					//
					//  If the new job was not created, remove it.
					//

					if ( newJob != null )
					{
						try
						{
							newJob.DeleteFromGuiDirect();
						}
						catch ( Exception ex )
						{
                            UtilityServices.Configuration.LogManager.Log( ex );
						}
					
						newJob = null;
					}
				}

				//
				//  Unlock the new job.
				//

				BusinessObjectFactory.UnlockJob( mOptions.NewJobCode );

				foreach ( Job job in JobFactory.GetFactory().GetLoadedJobs() )
				{
					if ( !oldJobs.Contains( job ) && newJob != job && !job.IsLibraryJob )
					{
						job.Close();
					}
				}

				if ( newJob != null )
				{
					//
					//  Tell the main dialog to show the job.
					//

					IManagedMainDialog mainDialog = ((IManagedMainDialog)mMainDialog).MakeJobVisible( newJob );

					//
					//  Show the default form for the job.
					//

					mainDialog.ShowDefaultForm( newJob );

					//
					//  Show a bubble.
					//

					string message = UIContent.BidWizardBubbleHelpNewJobFinished;
					BubbleHelp.Show( "BidWizardFinished", message, (Form)mainDialog );
				}
			}

			return success;
		}

		#endregion

		#region PopulateNewJob()

		private static Dictionary<Guid, Guid> PopulateNewJob( Job newJob )
		{
			//
			//  Save off importing state.
			//

			bool wasImporting = JobFactory.GetFactory().IsImporting;
			CostItemFactory.GetFactory().IsDependentAssignmentReproductionSuppressed( newJob, true );

			try
			{
				//
				//  Get information from the options.
				//

                BidWizardOptions options = Instance.mOptions;

				//
				//  Set importing state to bypass certain reproduction rules.
				//

				JobFactory.GetFactory().IsImporting = true;

				//
				//  Load source jobs.
				//

				Job srcPropertiesJob = Job.LoadJob( options.SourceJobCodeJobProperties, true, false );
				Job srcFDataJob = Job.LoadJob( options.SourceJobCodeFoundationData, true, false );

				//
				//  Batch operations.
				//

				using ( BatchHelper batchHelper = new BatchHelper( newJob, CurrencyFactory.GetFactory() ) )
				{
					//
					//  Create and populate the foundation data.
					//

					Currency currency = CurrencyFactory.GetFactory().GetCurrency( srcFDataJob, srcPropertiesJob.DefaultCurrencyName );
					// The default currency is looked for first in the foundation data source and
					// then in the properties source. If neither has it, no currency is copied.
					if ( currency == null )
					{
						currency = CurrencyFactory.GetFactory().GetCurrency( srcPropertiesJob, srcPropertiesJob.DefaultCurrencyName );
					}
					if ( currency != null )
					{
						currency.CloneTo( newJob, false );
					}

					//
					//  Create and populate the job properties.
					//

					try
					{
						UnitConversionServices.CurrencyFactory.IgnoreNullCurrencyCheck = true;
						newJob.CopyJobProperties( srcPropertiesJob, false );
					}
					finally
					{
						UnitConversionServices.CurrencyFactory.IgnoreNullCurrencyCheck = false;
					}

					//
					//  Set the source job on the destination job in order to utilize
					//  default template user tags.
					//

					if ( options.WizardSubType == WizardSubType.CopyPayItems && !options.ImportPayItemsFromFile )
					{
						newJob.SourceJobCode = options.SourceJobCodePayItems;
					}
					else
					{
						if ( options.WizardSubType == WizardSubType.CopyPayItems && options.ImportPayItemsFromFile && options.ReproduceCostItems )
						{
							// Assuming SourceJobCodeCostItems is a string, Length == 1 with
							// [0].ToString() uses the code only when it is a single character.
							if ( options.SourceJobCodeCostItems != null ? options.SourceJobCodeCostItems.Length == 1 : false )
							{
								newJob.SourceJobCode = options.SourceJobCodeCostItems[ 0 ].ToString();
							}
							else
							{
								newJob.SourceJobCode = null;
							}
						}
						else
						{
							if ( options.WizardSubType == WizardSubType.CopyCostItems )
							{
								newJob.SourceJobCode = options.SourceJobCodeCostItems;
							}
							else
							{
								newJob.SourceJobCode = null;
							}
						}
					}

					//
					//  Copy factories.
					//

					PayItemFactory.GetFactory().CopyFactoriesForWizard( newJob, srcPropertiesJob, new BusinessObjectFactory[]
						{
							Alternates.AlternateFactory.GetFactory(),
							ResourceServices.FuelCostFactory.GetFactory(),
							ResourceServices.CompetitorFactory.GetFactory(),
							UserFactory.GetFactory(),
							ResourceServices.ResourceFilterFactory.GetFactory(),
							ForecastMethodFactory.GetFactory()
						});
				}

				newJob.Description = options.NewJobDescription;
				if( options.CustomJobFolder != null )
				{
					// The archive path is a plain concatenation, so CustomJobFolder must already
					// end with a directory separator.
					newJob.AutoArchiveFilename = options.CustomJobFolder + newJob.Code + DataAccess.DataAccessManager.GetJobArchiveExtension( false, false );
				}

				PayItemFactory.GetFactory().CopyFactoriesForWizard( newJob, srcFDataJob, new BusinessObjectFactory[]
					{
						UserTagFactory.GetFactory(),
						UnitConversionServices.UnitOfMeasureFactory.GetFactory(),
						AccountFactory.GetFactory(),
						QuoteGroupTagFactory.GetFactory(),
						ResourceServices.GeographicAreaFactory.GetFactory(),
						ResourceServices.OrganizationalCategoryFactory.GetFactory(),
						ResourceServices.ResourceFileFactory.GetFactory(),
						ResourceServices.WageZoneFactory.GetFactory(),
						ResourceServices.WeatherTagFactory.GetFactory(),
						ResourceServices.WorkersCompOverrideFactory.GetFactory(),
						CurrencyFactory.GetFactory(),
						PriceCategoryFactory.GetFactory()
					});

				if (options.IsImportingNonUtilizedResources)
				{
					foreach (string sourceJobCode in options.SourceJobCodesResources)
					{
						Job sourceResourcesJob = Job.LoadJob(sourceJobCode, true, false);

						PayItemFactory.GetFactory().CopyFactoriesForWizard(newJob, sourceResourcesJob,
							new BusinessObjectFactory[]
							{
								ResourceFactory.GetFactory(),
								ResourceAssemblyFactory.GetFactory()
							});
					}
				}

				//
				//  Copy over the rate masters and the standard cost items including markup.
				//
				
				Job sourceCostItemsJob = Job.LoadJob(options.SourceJobCodeUnassignedCostItems, true, false);
				
				PayItemFactory.GetFactory().CopyFactoriesForWizard( newJob, sourceCostItemsJob, new BusinessObjectFactory[]
					{
						CostItemServices.RateMasterFactory.GetFactory()
					});


				// The returned map pairs source and new cost item UIDs. CreateNewJob stores it for
				// later dependent assignment reproduction and clears it in finally.
				Dictionary<Guid, Guid> oldNewIdMap = PayItemFactory.GetFactory().CopyStandardCostItems( newJob,
                    sourceCostItemsJob,
					options.CopyMarkup,
                    (options.WizardType == WizardType.NewJob) && options.IsUnassignedCostItemsUsingLibrary,
					true, /* custom and non-utilized labor */
					true, /* external rates */
					true /* associated jobs */ );

				return oldNewIdMap;
			}
			finally
			{
				//
				//  Restore importing state.
				//

				CostItemFactory.GetFactory().IsDependentAssignmentReproductionSuppressed( newJob, false );
				JobFactory.GetFactory().IsImporting = wasImporting;
			}
		}

		#endregion

		#region LoadSourceJobsForNewJob()

		
		private bool LoadSourceJobsForNewJob()
		{
			ArrayList jobCodes = new ArrayList();
			// "HDLibrary" always comes first. Permission is asked for every job before anything is
			// locked or loaded, so a refusal leaves nothing half open.
			jobCodes.Add( "HDLibrary" );
			if ( !jobCodes.Contains( mOptions.SourceJobCodeJobProperties ) )
			{
				jobCodes.Add( mOptions.SourceJobCodeJobProperties );
			}
			if ( !jobCodes.Contains( mOptions.SourceJobCodeFoundationData ) )
			{
				jobCodes.Add( mOptions.SourceJobCodeFoundationData );
			}
			if ( !jobCodes.Contains( mOptions.SourceJobCodeUnassignedCostItems ) )
			{
				jobCodes.Add( mOptions.SourceJobCodeUnassignedCostItems );
			}
			if ( !mOptions.ImportPayItemsFromFile && !jobCodes.Contains( mOptions.SourceJobCodePayItems ))
			{
				jobCodes.Add( mOptions.SourceJobCodePayItems );
			}
			else
			{
				// On a file import, only rows linked to a source pay item add their job.
				foreach ( BidWizardPayItemImportInfo info in mOptions.PayItemsToImport )
				{
					if ( info.SourcePayItemUID != Guid.Empty &&
						!jobCodes.Contains( info.SourcePayItemJobCode ) )
					{
						jobCodes.Add( info.SourcePayItemJobCode );
					}
				}
			}
			if (mOptions.IsImportingNonUtilizedResources)
			{
				//
				//  Add jobs containing resources that are to be imported.
				//

				foreach (string sourceJobCode in mOptions.SourceJobCodesResources)
				{
					if (!jobCodes.Contains(sourceJobCode))
					{
						jobCodes.Add(sourceJobCode);
					}
				}
			}
			if ( mOptions.ReproduceCostItems )
			{
				foreach ( string jobCode in mOptions.CostItemsToImportByJobCode.Keys )
				{
					if ( !jobCodes.Contains( jobCode ) )
					{
						jobCodes.Add( jobCode );
					}
				}
			}

			foreach ( string jobCode in jobCodes )
			{
				if ( !AskPermissionToOpenJob( jobCode ) )
				{
					return false;
				}
			}

			if ( !JobValidationUtilities.ValidateJobCode( mOptions.NewJobCode, true ) )
			{
				return false;
			}

			// The new job code must validate and be locked before the source jobs are loaded;
			// CreateNewJob unlocks it.
			if ( !BusinessObjectFactory.RequestJobLock( mOptions.NewJobCode, Guid.NewGuid(), UIContent.BidWizardJobLockReasonCreateJob, false ) )
			{
				return false;
			}

			foreach ( string jobCode in jobCodes )
			{
				if ( Job.LoadJob( jobCode, false, false ) == null )
				{
					return false;
				}
			}

			return true;
		}

		#endregion

		#region ImportPayItems()

		
		private bool ImportPayItems()
		{
			bool success = false;

			if ( mOptions.PayItemsToImport.Count == 0 )
			{
				success = true;
			}
			else
			{
				ArrayList oldJobs = new ArrayList( JobFactory.GetFactory().GetLoadedJobs() );

				try
				{
					bool isNewJob = ( mOptions.WizardType == WizardType.NewJob );
					Job[] sourceJobs = ( isNewJob ? null : LoadSourceJobsForImportPayItems() );
					if ( isNewJob || sourceJobs != null )
					{
						Job destinationJob = Job.LoadJob( isNewJob ? mOptions.NewJobCode : mOptions.DestinationJobCode );
						Job[] jobs = { destinationJob };

						// A destination with an established original budget does no work but still
						// counts as a failure.
						if ( isNewJob || !destinationJob.IsOriginalBudgetEstablished )
						{
							BidWizardResult result = null;

							if ( isNewJob )
							{
								result = (BidWizardResult)BusinessObjectRequestManager.RequestLocalWork( jobs, typeof( BidWizard ), true, "ImportPayItemsWork", "@ImportPayItemsWork", mOptions );
							}
							else
							{
								if ( !destinationJob.IsOriginalBudgetEstablished )
								{
									result = (BidWizardResult)BusinessObjectRequestManager.SendRequestCommon( BusinessObjectRequestManager.CreateWorkRequest( jobs, sourceJobs, typeof( BidWizard ), "ImportPayItemsWork", false, true, false, false, "@ImportPayItemsWork", mOptions ), null, null );
								}
							}

							// Only a destination opened by the wizard itself is saved. One the
							// user already had open is left unsaved.
							if ( !oldJobs.Contains( destinationJob ) )
							{
								destinationJob.Save();
							}

							ProcessResult( destinationJob, result );

							success = true;
						}
					}
				}
				finally
				{
					foreach ( Job job in JobFactory.GetFactory().GetLoadedJobs() )
					{
						//
						//  Reload and close the jobs.
						//
						
						if ( !oldJobs.Contains( job ) )
						{
							// Jobs opened for the wizard are reloaded without saving and then
							// closed, so changes they picked up during the work are discarded.
							job.Load( false, job.RestrictAccessBidWizard );
							job.Close();
						}
					}
				}
				
				//
				//  Create error log when import file contains bad records or duplicates.
				//
				
                if( success && Options.ImportPayItemsFromFile )
				{
					StringBuilder errorBuilder = new StringBuilder();
					
					foreach( BidWizardPayItemImportInfo info in Options.PayItemsToImport )
					{
                        if( info.ImportInfo != null && info.ImportInfo.mErrorMessage != null )
						{
							errorBuilder.Append( info.ImportInfo.mErrorMessage );
						}
					}
					
					if( errorBuilder.Length > 0 )
					{
						Utility.MessageBoxShow( errorBuilder.ToString(), UIContent.Attention, MessageBoxButtons.OK );
                    }
				}
			}

			return success;
		}

		#endregion

		#region LoadSourceJobsForImportPayItems()

		
		private Job[] LoadSourceJobsForImportPayItems()
		{
			string destinationJobCode = ( mOptions.WizardType == WizardType.NewJob ) ? mOptions.NewJobCode : mOptions.DestinationJobCode;
			ArrayList jobCodes = new ArrayList();
			ArrayList jobs;

			if ( !mOptions.ImportPayItemsFromFile )
			{
				jobCodes.Add( mOptions.SourceJobCodePayItems );
			}
			if ( mOptions.ReproduceCostItems )
			{
				foreach( string jobCode in mOptions.CostItemsToImportByJobCode.Keys )
				{
					if ( !jobCodes.Contains( jobCode ) )
					{
						jobCodes.Add( jobCode );
					}
				}
			}

			foreach ( string jobCode in jobCodes )
			{
				if ( !AskPermissionToOpenJob( jobCode ) )
				{
					return null;
				}
			}

			if ( Job.LoadJob( destinationJobCode ) == null )
			{
				return null;
			}

			jobs = new ArrayList();

			foreach ( string jobCode in jobCodes )
			{
				Job job = Job.LoadJob( jobCode, false, false );
				if ( job == null )
				{
					return null;
				}

				jobs.Add( job );
			}

			return (Job[])jobs.ToArray( typeof( Job ) );
		}

		#endregion

		#region AppendTaskNotes( string taskNotes )

		/// <summary>
		/// The first note of a request is marked by a task name that starts with "@". It clears the
		/// builder, adds a title, and blanks the name. The caller writes the joined text back only
		/// when this returns true. The builder is static and shared across calls.
		/// </summary>
		private static  bool AppendTaskNotes( string taskNotes )
		{
			//
			//  Process task note logging.
			//

            bool needsNotesPrep = ((WorkRequest)BusinessObjectFactory.CurrentWorkRequest).TaskName.StartsWith( "@" );
			if ( needsNotesPrep )
			{
				mTaskNotesBuilder.Remove( 0, mTaskNotesBuilder.Length );
				mTaskNotesBuilder.Append( @"Bid Wizard" );
                ((WorkRequest)BusinessObjectFactory.CurrentWorkRequest).TaskName = string.Empty;
			}
			mTaskNotesBuilder.Append( " - " );
			mTaskNotesBuilder.Append( taskNotes );

			return needsNotesPrep;
		}

		#endregion

		#region ImportPayItemsWork( BidWizardOptions options )

		private static BidWizardResult ImportPayItemsWork( BidWizardOptions options )
		{
			bool needsNotesPrep = false;

			//
			//  Get the destination job.
			//

			Job destinationJob = Job.LoadJob( options.WizardType == WizardType.NewJob ?
				options.NewJobCode : options.DestinationJobCode );

			//
			//  Bypass business rules and dependencies that are not needed to copy pay items.
			//

			bool wasImporting = JobFactory.GetFactory().IsImporting;

			try
			{
				JobFactory.GetFactory().IsImporting = true;
				
				//
				//  Batch operations for pay items and employment costs.
				//

				using ( BatchHelper batchHelper = new BatchHelper( destinationJob,
                    PayItemFactory.GetFactory(),
					CostItemServices.EmploymentFactory.GetFactory() ) )
				{
					//
					//  Copy pay items.
					//

					Hashtable payItemsByImportInfo = null;
					
					//
					//  Uses Pay Items from file to Copy over if selected
					//
					
					if( options.ImportPayItemsFromFile )
					{
						payItemsByImportInfo = ImportPayItemsFromFileWork( destinationJob, options );
					}
					else if ( options.WizardSubType == WizardSubType.CopyPayItems ||
                        !destinationJob.PayItemLocked )
					{
						payItemsByImportInfo = ImportPayItemsFromJobWork( destinationJob, options );
					}
					
					// A task note is written only when at least one pay item came in and the job
					// tracks changes.
					if ( destinationJob.IsTrackingChanges && payItemsByImportInfo != null && payItemsByImportInfo.Count > 0 )
					{
						//
						//  Process task note logging.
						//

                        needsNotesPrep = AppendTaskNotes(string.Format("Import Pay Items from '{0}'", options.ImportPayItemsFromFile
																					? options.PayItemImportPath
																					: options.SourceJobCodePayItems));
					}

						
					//
					//  Reproduce cost items and dependent assignments.
					//

					BidWizardResult result = null;

					if ( options.ReproduceCostItems )
					{
						result = ReproduceCostItems( destinationJob, options, payItemsByImportInfo );
					}
					else
					{
						ReproduceDependentAssignments( destinationJob, options, ref result );
					}

					//
					//  End the first batch operation and then start the second one.
					//

					batchHelper.EndBatchOperation();
					batchHelper.BeginBatchOperation();

					//
					//  Order the pay items by id in the case they are not already ordered.
					//

					ArrayList payItems = PayItemFactory.GetFactory().GetPayItems( destinationJob, null );
					PayItemFactory.GetFactory().ReorderPayItems( destinationJob, payItems, true );
					
					//
					//	Calculate the total of UnitPrice x Quantity for all PayItems that exist in the
					//	Job, so that the "Balanced Unit Price" can be calculated for all PayItems
					//	that have an Unbalance Method of "Balanced Unit Price Specific Gravity".
					//	We only have to calculate it once for all pay items as we import them.
					//
					
					PayItemFactory.GetFactory().CalculateBalancedUnitPrice( destinationJob );

					return result;
				}
			}
			finally
			{
				//
				//  Process task note logging.
				//

				if ( needsNotesPrep )
				{
                    ((WorkRequest)BusinessObjectFactory.CurrentWorkRequest).TaskName = mTaskNotesBuilder.ToString();
				}

				//
				//  Restore importing state.
				//

				JobFactory.GetFactory().IsImporting = wasImporting;
			}
		}

		#endregion

		#region ImportPayItemsFromJobWork( Job destinationJob, BidWizardOptions options )

		private static Hashtable ImportPayItemsFromJobWork( Job destinationJob, BidWizardOptions options )
		{
			//
			//  Table containing the pay items by import info in case they need mapped to dependent assignments.
			//

			Hashtable payItemsByImportInfo = new Hashtable();

			// Once an original budget is established nothing is imported, and an empty table is
			// returned.
			if ( !destinationJob.IsOriginalBudgetEstablished ) 
			{
				//
				//  Sort the pay items by hidden sort so that dependent assignments can reference parents later.
				//

				options.PayItemsToImport.Sort( PayItemImportInfoSorter.Instance );
				Job sourceJob = Job.LoadJob( options.SourceJobCodePayItems, true, false );
				ArrayList sourcePayItems = new ArrayList();
				ArrayList destPayItems = new ArrayList();

				//
				//  Validate and filter the pay items.
				//

				if ( options.WizardSubType == WizardSubType.CopyCostItems && destinationJob.PayItemLocked )
				{
					// In CopyCostItems a locked destination adds no pay items, so the list is
					// emptied and the later loops do nothing.
					options.PayItemsToImport.Clear(); /* nothing to do */
				}
				else
				{
					for ( int i = 0; i < options.PayItemsToImport.Count; ++i )
					{
						BidWizardPayItemImportInfo info = (BidWizardPayItemImportInfo)options.PayItemsToImport[ i ];

						PayItem sourcePayItem = PayItemFactory.GetFactory().GetPayItem( sourceJob, info.UID );
						
						if ( sourcePayItem == null ||
                            (
                            destinationJob.PayItemLocked &&
                            destinationJob.IsMaintainingCBSStructure &&
                            ( sourcePayItem.LockedCostItem != null ) &&
                            ( sourcePayItem.LockedCostItem.GetLikeCostItem( destinationJob ) != null )
							) )
						{
							// Drop missing source pay items. In a locked CBS destination, also
							// drop those whose locked cost item already exists there. The i--
							// keeps the index on the next element, and sourcePayItems stays
							// parallel to PayItemsToImport.
							options.PayItemsToImport.RemoveAt( i-- );
							continue;
						}

						if ( options.WizardSubType == WizardSubType.CopyCostItems )
						{
							info.Description = sourcePayItem.Description;
							info.OriginalForecastQuantity = sourcePayItem.OriginalForecastQuantity.DisplayValue;
							info.OriginalPayQuantity = sourcePayItem.OriginalPayQuantity.DisplayValue;
							info.PositionCode = sourcePayItem.PositionCode;
							info.HiddenSort = sourcePayItem.HiddenSort;
							info.LineID = sourcePayItem.LineID;
						}

						sourcePayItems.Add( sourcePayItem );
						destPayItems.Add( null );
					}

					// Index i links PayItemsToImport, sourcePayItems and destPayItems. Sorting two
					// of them separately keeps them aligned only if HiddenSort order and pay item
					// order agree.
					if ( options.WizardSubType == WizardSubType.CopyCostItems )
					{
						//
						//  Sort the pay items by hidden sort so that dependent assignments can reference parents later.
						//

						options.PayItemsToImport.Sort( PayItemImportInfoSorter.Instance );

						//
						//  Sort the source pay items by order to ensure the same order of destination pay items is maintained.
						//

						sourcePayItems.Sort( PayItemFactory.PayItemOrderComparer.Instance );

						//
						//  Look for existing pay items in the destination job.
						//

						for ( int i = 0; i < sourcePayItems.Count; ++i )
						{
							PayItem sourcePayItem = (PayItem)sourcePayItems[ i ];
							PayItem destPayItem = null;

							// Matching is by PayItemID only, and the first hit is taken. A match
							// is updated in place instead of being cloned.
							ArrayList foundPayItems = PayItemFactory.GetFactory().GetBusinessObjects( destinationJob, "PayItemID", sourcePayItem.PayItemID );
							if ( foundPayItems != null && foundPayItems.Count > 0 )
							{
								destPayItem = (PayItem)foundPayItems[ 0 ];
							}

							destPayItems[ i ] = destPayItem;
						}
					}
				}

				//
				//  Initialize the progress bar.
				//

				ProgressBarDialog.Instance.Init( options.PayItemsToImport.Count, UIContent.BidWizardProgressTitleImportingPayItems );

				try
				{
					//
					//  Pay item UID map.
					//

					Dictionary<Guid, Guid> payItemUidMap = new Dictionary<Guid, Guid>();

					for ( int i = 0; i < options.PayItemsToImport.Count; ++i )
					{
						BidWizardPayItemImportInfo info = (BidWizardPayItemImportInfo)options.PayItemsToImport[ i ];
						PayItem sourcePayItem = (PayItem)sourcePayItems[ i ];
						ProgressBarDialog.Instance.Step( sourcePayItem.PayItemID );

						//
						//  Find the pay item in the destination job. If not found, make a copy.
						//

						PayItem destPayItem = (PayItem)destPayItems[ i ];
						bool wasCreated = false;

						if ( destPayItem == null )
						{
							destPayItem = (PayItem)sourcePayItem.CloneTo( destinationJob, false );
							wasCreated = true;
						}

						//
						//  Map the source pay item UID to the destination pay item/cost item UID.
						//

						payItemUidMap.Add( sourcePayItem.UID, destPayItem.UID );

						//
						//  Populate the cost item copy info with destination pay item/cost item UIDs.
						//

						if ( wasCreated )
						{
							destPayItem.LineID = info.LineID;
							destPayItem.Description = info.Description;
							destPayItem.ParentUID = info.ParentUID;
							destPayItem.OriginalPayQuantity = (Quantity)destPayItem.CreateViewDependentValue( "OriginalPayQuantity", info.OriginalPayQuantity, ViewDependentValueType.Normal );
							destPayItem.OriginalForecastQuantity = (Quantity)destPayItem.CreateViewDependentValue( "OriginalForecastQuantity", info.OriginalForecastQuantity, ViewDependentValueType.Normal );
							destPayItem.DataSource = sourcePayItem.JobAttachedTo.Code;
							destPayItem.ReferenceNumber = sourcePayItem.PayItemID;
						}

						Guid newParentUID = destPayItem.ParentUID;
						// The parent UID still holds the source UID. It is remapped only when the
						// parent was imported earlier in this loop; otherwise the item becomes
						// top-level. This is why the list is sorted by HiddenSort first.
						if ( newParentUID != Guid.Empty && payItemUidMap.TryGetValue( newParentUID, out newParentUID ) )
						{
							destPayItem.ParentUID = newParentUID;
						}
						else
						{
							destPayItem.ParentUID = Guid.Empty;
						}

                        //
                        //  Round the Pay Item to the Job Level if Needed.
                        //
                        if ( destPayItem.RoundingPrecision > destinationJob.PricePrecision )
                        {
                            destPayItem.RoundingPrecision = destinationJob.PricePrecision;
                        }

						//
						//  Create the default cost item if needed.
						//

						if ( options.WizardSubType == WizardSubType.CopyPayItems )
						{
							CreateDefaultCostItemIfNeeded( destinationJob, options, destPayItem, info );
						}

						//
						//  Update the cost item map for updating destination cost properties later.
						//

						options.AddToReproducedCostItemMap( sourcePayItem.LockedCostItem, destPayItem.LockedCostItem );

						//
						//  Clear the subtotal.
						//

						if ( !options.CopyPayItemSubtotals )
						{
							destPayItem.ClearSubtotal();
						}

						payItemsByImportInfo.Add( info, destPayItem );
					}

					//
					//  Order the pay items by id in the case they are not already ordered.
					//

					ArrayList payItems = PayItemFactory.GetFactory().GetPayItems( destinationJob, null );
					PayItemFactory.GetFactory().ReorderPayItems( destinationJob, payItems, false );
				}
				finally
				{
					ProgressBarDialog.Instance.WorkCompleted();
				}
			}

			return payItemsByImportInfo;
		}

		#endregion

		#region ImportPayItemsFromFileWork( Job destinationJob, BidWizardOptions options )

		private static Hashtable ImportPayItemsFromFileWork( Job destinationJob, BidWizardOptions options )
		{
			//
			//  Table containing the pay items by import info in case they need mapped to dependent assignments.
			//

			Hashtable payItemsByImportInfo = new Hashtable();

			if ( !destinationJob.IsOriginalBudgetEstablished )
			{
				//
				//  List to contain the created unit of measures.
				//

				ArrayList createdUnitOfMeasures = new ArrayList();

				//
				//  Sort the pay items by hidden sort so that dependent assignments can reference parents later.
				//

                options.PayItemsToImport.Sort(PayItemImportInfoSorter.Instance);
				
				//
				//  Batch operation for units of measure.
				//

				UnitConversionServices.UnitOfMeasureFactory.GetFactory().BeginBatchOperation( destinationJob );

				//
				//  Initialize the progress bar.
				//

				ProgressBarDialog.Instance.Init( options.PayItemsToImport.Count, UIContent.BidWizardProgressTitleImportingPayItems );
			
				try
				{

					//
					//  Don't recalc the order number while the pay items are imported.
					//
					PayItem.SkipPayItemReordering = true;	
					
					for ( int i = 0; i < options.PayItemsToImport.Count; ++i )
					{
						BidWizardPayItemImportInfo info = (BidWizardPayItemImportInfo)options.PayItemsToImport[ i ];
                        // Rows with an empty UID are skipped and never reach payItemsByImportInfo.
                        if (info.UID != Guid.Empty)
                        {
                            ProgressBarDialog.Instance.Step(info.ImportInfo.mItemCode);

                            //
                            //  Internal global variable used to bypass the LockedCostItem Creation process. We only want to
                            //  do this process for PayItems that do not have a Cost Item Detail USE the FILTERED Cost Item Import information.
                            //  if an item is in the Cost Item Import filtered list then the Cost Item for the PayItem should not be created.
                            //
                            PayItem.SkipLockedCostItemCreation = false;
                            if (options.ReproduceCostItems)
                            {
                                foreach (ArrayList costItemList in options.CostItemsToImportByJobCode.Values)
                                {
                                    foreach (BidWizardCostItemImportInfo costItem in costItemList)
                                    {
                                        // A reference comparison is intended: the cost item info
                                        // points at this very pay item import info. When a cost
                                        // item will be reproduced for this pay item, creating a
                                        // default locked cost item is suppressed.
                                        if ((object)costItem.PayItem == (object)info)
                                        {
                                            PayItem.SkipLockedCostItemCreation = true; // no need go any further
                                            break;
                                        }
                                    }

                                    if (PayItem.SkipLockedCostItemCreation)
                                    {
                                        break;
                                    }

                                }
                            }

                            //
                            //  Create the pay item.
                            //

                            PayItem destPayItem = PayItemFactory.GetFactory().CreatePayItem(destinationJob);
                            destPayItem.BeginEdit();
                            destPayItem.LineID = info.LineID;
                            destPayItem.PayItemID = info.ImportInfo.mItemCode;
                            destPayItem.Description = info.Description;

                            UnitOfMeasure unitOfMeasure = UnitConversionServices.UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(destinationJob,
                                info.ImportInfo.mUnitOfMeasure);
                            // An unknown unit of measure is created on the fly and its name
                            // recorded. The user is shown these names after the batch ends.
                            if (unitOfMeasure == null)
                            {
                                unitOfMeasure = UnitConversionServices.UnitOfMeasureFactory.GetFactory().CreateUnitOfMeasure(destinationJob,
                                    info.ImportInfo.mUnitOfMeasure, options.PayItemImportAgency);
                                createdUnitOfMeasures.Add(unitOfMeasure.Name);
                            }
                            destPayItem.UnitOfMeasureUID = unitOfMeasure.UID;
                            destPayItem.AlternateUnitOfMeasureUID = unitOfMeasure.DefaultAlternateUID;

                            destPayItem.OriginalPayQuantity = (Quantity) destPayItem.CreateViewDependentValue("OriginalPayQuantity",
                                info.OriginalPayQuantity, ViewDependentValueType.Normal);
                            destPayItem.OriginalForecastQuantity = (Quantity) destPayItem.CreateViewDependentValue("OriginalForecastQuantity",
                                info.OriginalForecastQuantity, ViewDependentValueType.Normal);
                            // A zero unit price in the file keeps the default price instead of
                            // writing zero.
                            if (info.ImportInfo.mUnitPrice != 0)
                            {
                                destPayItem.UnitPrice = new UnitQuantity(destPayItem, info.ImportInfo.mUnitPrice, ViewDependentValueType.Normal);
                            }

                            if (info.ImportInfo.mFixedFinalPay)
                            {
                                destPayItem.PaymentMethod = PaymentMethodFactory.GetFactory().GetFixedFinalPayPaymentMethod(
                                    destPayItem.JobAttachedTo);
                            }

                            // Values copied from a matching source pay item come after the file
                            // values, so they win for the fields they set, including UnitPrice.
                            CopyPayItemInfo(info.SourcePayItemUID == Guid.Empty ? null : Job.LoadJob(info.SourcePayItemJobCode, true, false),
                                info.SourcePayItemUID, destPayItem);

                            destPayItem.DataSource = options.PayItemImportAgency;
                            destPayItem.ReferenceNumber = destPayItem.PayItemID;

                            if (info.ImportInfo.mUdfValues != null)
                            {
                                foreach (KeyValuePair<string, string> udf in info.ImportInfo.mUdfValues)
                                {
                                    destPayItem.SetColumnValueDirect(udf.Key, udf.Value);
                                }
                            }

                            destPayItem.EndEdit();

                            //
                            //  Map the file import info to the destination pay item.
                            //

                            payItemsByImportInfo.Add(info, destPayItem);
                        }
					}
				}
				finally
				{
					//
					//  End the batch operation.
					//

					UnitConversionServices.UnitOfMeasureFactory.GetFactory().EndBatchOperation( destinationJob );

					//
					//  Prompt for generic unit of measures that were created.
					//

					if ( UIHelper.IsUserInteractionAllowed )
					{
						PayItemImport.Instance.ShowBadUMDialog( destinationJob, createdUnitOfMeasures );
					}

					//
					//  Work is completed.
					//

					ProgressBarDialog.Instance.WorkCompleted();
                    PayItem.SkipLockedCostItemCreation = false;
                    PayItem.SkipPayItemReordering = false;
				}
			}

			return payItemsByImportInfo;
		}

		#endregion

		#region CopyPayItemInfo( Job sourcePayItemJob, Guid sourcePayItemUid, PayItem destinationPayItem )

		private static void CopyPayItemInfo( Job sourcePayItemJob, Guid sourcePayItemUid, PayItem destinationPayItem )
		{
			if ( sourcePayItemJob != null &&
				 sourcePayItemUid != Guid.Empty )
			{
				PayItem sourcePayItem = PayItemFactory.GetFactory().GetPayItem( sourcePayItemJob, sourcePayItemUid );

				if ( sourcePayItem != null )
				{
                    AssignForeignKeyValue(sourcePayItem, destinationPayItem, "PaymentMethodUID");
                    AssignForeignKeyValue(sourcePayItem, destinationPayItem, "AccountUID");
                    AssignForeignKeyValue(sourcePayItem, destinationPayItem, "UserTag1UID");
                    AssignForeignKeyValue(sourcePayItem, destinationPayItem, "UserTag2UID");
                    AssignForeignKeyValue(sourcePayItem, destinationPayItem, "UserTag3UID");

					destinationPayItem.AlertJobMin = sourcePayItem.AlertJobMin;
					destinationPayItem.AlertJobMax = sourcePayItem.AlertJobMax;
					destinationPayItem.AlertPriceMin = (UnitQuantity)((Quantity)sourcePayItem.AlertPriceMin).Clone( destinationPayItem, true );
					destinationPayItem.AlertPriceMax = (UnitQuantity)((Quantity)sourcePayItem.AlertPriceMax).Clone( destinationPayItem, true );
					destinationPayItem.ProposalSubtotal = sourcePayItem.ProposalSubtotal;
					destinationPayItem.ProposalSubtotalDescription = sourcePayItem.ProposalSubtotalDescription;

					// Unit Price
					destinationPayItem.UnitPrice = (UnitQuantity) (((Quantity)sourcePayItem.UnitPrice).Clone(destinationPayItem, true));
				}
			}
		}

		#endregion

		#region AssignForeignKeyValue( BusinessObject sourceObject, BusinessObject destinationObject, string fieldName )

		private static void AssignForeignKeyValue( BusinessObject sourceObject, BusinessObject destinationObject, string fieldName )
		{
			ColumnInfo columnInfo = sourceObject.Factory.GetColumnInfo( fieldName );
			Guid foreignKeyUid = sourceObject.GetColumnGuid( fieldName );

			if ( foreignKeyUid != Guid.Empty )
			{
				BusinessObject sourceForeignKey = columnInfo.Factory.GetBusinessObject( sourceObject.JobAttachedTo, foreignKeyUid );

				if ( sourceForeignKey != null )
				{
					BusinessObject destinationForeignKey = sourceForeignKey.GetLikeInstance( destinationObject.JobAttachedTo, null );

					if ( destinationForeignKey == null )
					{
						destinationForeignKey = sourceForeignKey.CloneTo( destinationObject.JobAttachedTo, false );
					}

					if ( destinationForeignKey != null )
					{
						columnInfo.SetPropertyOnBusinessObject( destinationObject, destinationForeignKey.UID );
					}
				}
			}
		}

		#endregion

		#region CreateDefaultCostItemIfNeeded( ... )

		
		private static void CreateDefaultCostItemIfNeeded( Job destinationJob, BidWizardOptions options, PayItem destPayItem, BidWizardPayItemImportInfo info )
		{
			//
			//  Avoid creating cost item ownership for the destination pay item if cost items are reproduced,
			//  because that's how dependent's pay item is updated later. If not, the dependent's properties
			//  are not reproduced.
            //  Also, don't create the Cost Item if we are COPYING the Cost Items from another Job - We are going to copy
            //  both now, not just the Cost Items.
			//

			if ( destinationJob.PayItemLocked &&
				 destPayItem.LockedCostItem == null )
			{
				bool createCostItem = true;

                if (options.ReproduceCostItems)
				{
                    foreach (ArrayList costItemList in options.CostItemsToImportByJobCode.Values)
					{
						foreach ( BidWizardCostItemImportInfo costItem in costItemList )
						{
							if ( costItem.PayItem == info )
							{
								createCostItem = false;
								break;
							}
						}

						if ( !createCostItem ) break;
					}
				}

				if ( createCostItem )
				{
					destPayItem.UpdateLockedCostItem();
				}
			}
		}

		#endregion

		#region CopyCostItems()

		
		private bool CopyCostItems()
		{
			bool success = true;

			//
			//  Determine if there are any changes in the tree. If so, prompt the user. Otherwise,
			//  don't show the form because there is nothing to copy.
			//

			foreach ( ArrayList costItems in mOptions.CostItemsToImportByJobCode.Values )
			{
				if ( costItems.Count > 0 )
				{
					success = false;
				}
			}

			if ( !success )
			{
				string instructions = UIContent.BidWizardMessageCopyCostItems;
				bool isNewJob = ( mOptions.WizardType == WizardType.NewJob );
				bool isCompetitive = Job.GetIsMaintainingCBSStructure( isNewJob ?
                    mOptions.SourceJobCodeJobProperties :
                    mOptions.DestinationJobCode );

                //
                //  Ask the user which cost item information is to be kept.
                //
                bool gatherInfo = true;

				CostItemCopyInformationDialog dialog = new CostItemCopyInformationDialog( instructions,
                    true,
                    (!isNewJob && isCompetitive),
                    true,
                    (!isNewJob && isCompetitive),
                    (isNewJob || !isCompetitive),
                    (!isNewJob) );

                //
                //  Check to see if the user does not want to be prompted if this cost item information is not available.
                //

                string templateName = dialog.Name;
                bool[] templateResponse = UserPreferences.GetUserResponse(templateName);
                // The dialog is skipped only when the saved preference's first value is true,
                // meaning never show again. Cancel abandons the copy, which counts as success
                // because success is then false... it was set false above, so a cancel returns
                // false.
                if (templateResponse == null ||
                       templateResponse.Length == 0 ||
                            (templateResponse.Length > 0 && !templateResponse[0]))
                {
                     dialog.NeverShowAgain = false;
                    if ( dialog.ShowDialog( mRegisterDialog ?? mMainDialog ) == DialogResult.Cancel )
                    {
                        gatherInfo = false;
                    }
                    else
                    {
                        UserPreferences.SaveUserResponse( templateName, dialog.NeverShowAgain );
                    }
                }

				if ( gatherInfo )
				{
					//
					//  Save the list of loaded jobs.
					//

					ArrayList oldJobs = new ArrayList( JobFactory.GetFactory().GetLoadedJobs() );

					try
					{
						//
						//  Load the source jobs necessary to copy the cost items.
						//

						Job[] sourceJobs = ( isNewJob ? null : LoadSourceJobsForCopyCostItems() );
						if ( isNewJob || sourceJobs != null )
						{
							// A new job always keeps quantities and default properties; pay rules
							// follow the dialog.
							mOptions.KeepCostItemQuantity = ( isNewJob || dialog.KeepOriginalQuantities );
							mOptions.KeepCostItemPayRules = dialog.KeepOriginalPayRules;
							mOptions.KeepCostItemDefaultProperties = ( isNewJob || dialog.KeepOriginalDefaultProperties );

							Job destinationJob = Job.LoadJob( isNewJob ? mOptions.NewJobCode : mOptions.DestinationJobCode );
							Job[] jobs = { destinationJob };

							BidWizardResult result = null;

							if ( isNewJob )
							{
								result = (BidWizardResult)BusinessObjectRequestManager.RequestLocalWork( jobs, typeof( BidWizard ), true, "CopyCostItemsWork", "@CopyCostItemsWork", mOptions );
							}
							else
							{
								result = (BidWizardResult)BusinessObjectRequestManager.SendRequestCommon( BusinessObjectRequestManager.CreateWorkRequest( jobs, sourceJobs, typeof( BidWizard ), "CopyCostItemsWork", false, true, false, false, "@CopyCostItemsWork", mOptions ), null, null );
							}

							if ( !oldJobs.Contains( destinationJob ) )
							{
								destinationJob.Save();
							}

							ProcessResult( destinationJob, result );

							success = true;
						}
					}
					finally
					{
						foreach ( Job job in JobFactory.GetFactory().GetLoadedJobs() )
						{
							//
							//  Reload and close the jobs.
							//

							if ( !oldJobs.Contains( job ) )
							{
								job.Load( false, job.RestrictAccessBidWizard );
								job.Close();
							}
						}
					}
				}
			}

			return success;
		}

		#endregion

		#region LoadSourceJobsForCopyCostItems()

		
		private Job[] LoadSourceJobsForCopyCostItems()
		{
			if ( Job.LoadJob( ( mOptions.WizardType == WizardType.NewJob ) ? mOptions.NewJobCode : mOptions.DestinationJobCode ) == null )
			{
				return null;
			}

			if ( !AskPermissionToOpenJob( mOptions.SourceJobCodeCostItems ) )
			{
				return null;
			}

			Job job = Job.LoadJob( mOptions.SourceJobCodeCostItems, false, false );

            if (job==null)
                return null;

			return new Job[] { job };
		}

		#endregion

		#region CopyCostItemsWork( BidWizardOptions options )

		private static BidWizardResult CopyCostItemsWork( BidWizardOptions options )
		{
			BidWizardResult result = null;

			//
			//  Get the destination job.
			//

			Job destinationJob = Job.LoadJob( options.WizardType == WizardType.NewJob ?
				options.NewJobCode : options.DestinationJobCode );

			//
			//  Bypass business rules and dependencies that are not needed to reproduce cost items.
			//

			bool wasImporting = JobFactory.GetFactory().IsImporting;

			try
			{
				JobFactory.GetFactory().IsImporting = true;

				//
				//  Batch operations for employment costs.
				//

				using ( BatchHelper batchHelper = new BatchHelper( destinationJob,
					CostItemServices.EmploymentFactory.GetFactory() ) )
				{
					//
					//  Reproduce cost items.
					//

					if ( options.ReproduceCostItems )
					{
						//
						//  Only copy over the pay items if none exist in the job yet.
						//  Otherwise, do not bother with the extra work required to
						//  compare the pay items.
						//

						if ( destinationJob.PayItemLocked )
						{
							result = ReproduceCostItems( destinationJob, options, null );
						}
						else
						{
							result = ImportPayItemsWork( options );
						}
					}

					return result;
				}
			}
			finally
			{
				JobFactory.GetFactory().IsImporting = wasImporting;
			}
		}

		#endregion

		#region ReproduceCostItems( ... )

		
		private static BidWizardResult ReproduceCostItems( Job destinationJob, BidWizardOptions options, Hashtable payItemsByImportInfo )
		{
			BidWizardResult result = null;

			if ( options.WizardSubType == WizardSubType.CopyPayItems && !options.ImportPayItemsFromFile )
			{
                Job.LoadJob(options.SourceJobCodePayItems, true, false);
			}

			CostItemFactory costItemFactory = CostItemFactory.GetFactory();
            CostItem rootCostItem = costItemFactory.GetRootCostItem(destinationJob);

			//
			//  Maintain reproduction info passed to OnCopy_Assign and OnBusinessObjectRefresh.
			//

			costItemFactory.SavedReproductionInfo.IsInProgress = true;
			costItemFactory.SavedReproductionInfo.KeepPayRules = options.KeepCostItemPayRules;
			costItemFactory.SavedReproductionInfo.KeepQuantity = options.KeepCostItemQuantity;
			costItemFactory.SavedReproductionInfo.KeepDefaultProperties = options.KeepCostItemDefaultProperties;

			//
			//  Determine number of steps in progress bar.
			//
			int progressCount = 0;
			foreach (ArrayList costItemList in options.CostItemsToImportByJobCode.Values)
			{
				progressCount += costItemList.Count;
			}

			//
			//  Initialize the progress bar.
			//

			ProgressBarDialog.Instance.Init(progressCount, string.Format(UIContent.Reproducing, costItemFactory.HumanReadableName),
                new object[0]);

			//
			//  Reproduce the cost items, but batch operations.
			//

			try
			{
				//
				//  Reproduce pay items and cost items, employment costs.
				//

				using ( BatchHelper batchHelper = new BatchHelper( destinationJob,
                    ResourceFactory.GetFactory(),
					ResourceAssemblyMemberFactory.GetFactory(),
					CostItemPlugFactory.GetFactory(),
					CostItemServices.EmploymentCostFactory.GetFactory() ) )
				{
					//
					//  Suppress the reproduction of dependent assignments while the cost items are copied.
					//
					
					try
					{
						CostItemFactory.GetFactory().IsDependentAssignmentReproductionSuppressed( destinationJob, true );

						foreach ( string jobCode in options.SourceJobCodesCostItems )
						{
							ArrayList costItems = (ArrayList)options.CostItemsToImportByJobCode[ jobCode ];
							if ( costItems == null || costItems.Count == 0 )
							{
								continue;
							}

	                    
							//
							//  Copy the cost items.
							//

							Job sourceJob = Job.LoadJob( jobCode, true, false );

							costItems.Sort( CostItemImportInfoSorter.Instance );
							ArrayList targetCostInfo = (ArrayList)costItems.Clone();
							targetCostInfo.Sort();

							ArrayList destCostItems = new ArrayList();
							Hashtable costItemParentMap = new Hashtable();
							Hashtable destCostItemsByPayItem = new Hashtable();
							Hashtable costItemTakeOffMap = new Hashtable();

							foreach ( BidWizardCostItemImportInfo info in costItems )
							{
								if ( info.IsIncluded )
								{
									PayItem payItemMatch = null;

									// In CopyCostItems the destination already owns its pay items,
									// so the link from the import info to a pay item is dropped
									// and cost items are copied without one.
									if ( options.WizardSubType == WizardSubType.CopyCostItems && destinationJob.PayItemLocked )
									{
										info.PayItem = null;
									}
									else if ( payItemsByImportInfo != null && info.PayItem != null )
									{
										payItemMatch = (PayItem)payItemsByImportInfo[ info.PayItem ];
									}

									CostItem sourceCostItem = costItemFactory.GetCostItem( sourceJob, info.UID );
									ProgressBarDialog.Instance.Step(sourceCostItem == null ?
											UIContent.BidWizardProgressStepSkipped : sourceCostItem.WbsCode);


                                    // A missing source cost item, or a pay item that was asked for
                                    // but not imported, is skipped. When the destination's
                                    // original budget is established, the item is instead copied
                                    // without a pay item and the result is flagged so the user is
                                    // told about it.
                                    if ( sourceCostItem == null || ( payItemMatch == null && info.PayItem != null && !Guid.Empty.Equals( info.PayItem.UID ) ) )
									{
										if ( destinationJob.IsOriginalBudgetEstablished )
										{
											info.PayItem = null;
											payItemMatch = null;

											if ( result == null )
											{
												result = new BidWizardResult();
											}
											result.AnyPayItemsNotAddedBecauseOfBudget = true;
										}
										else
										{
											// When the source cost item is gone but its pay item
											// was imported, the pay item still gets its own locked
											// cost item, so it is not left without one.
											if ( sourceCostItem == null && payItemMatch != null )
											{
												payItemMatch.UpdateLockedCostItem();
											}

											continue;
										}
									}

									// Items are sorted by HiddenSort, so a parent is normally
									// copied before its children. A child whose parent was skipped
									// or never mapped goes under the root cost item.
									CostItem parentCostItem = rootCostItem;
									if ( costItemParentMap.ContainsKey( info.ParentUID ) )
									{
										parentCostItem = costItemFactory.GetCostItem( destinationJob,
											(Guid)costItemParentMap[ info.ParentUID ] );
									}

									ArrayList costItemsCopied = null;
									ArrayList sourceSubCostItems = null;
									CostItem destCostItem = costItemFactory.CopyCostItem( destinationJob,
                                        sourceCostItem, false, false, parentCostItem, ref costItemsCopied, ref sourceSubCostItems );

									if ( destCostItem != null )
									{
										// A copy that brought no sub cost items along, or any copy
										// in CopyPayItems, is treated as one item. Otherwise each
										// copied subordinate is handled on its own.
										if ( options.WizardSubType == WizardSubType.CopyPayItems ||
											 costItemsCopied.Count == 0 )
										{
											if ( options.KeepCostItemPayRules )
											{
												destCostItem.SetPayRulesBasedOnAnotherCostItem( sourceCostItem );
											}
											if ( !options.KeepCostItemDefaultProperties )
											{
												destCostItem.SetDefaultPropertiesBasedOnAnotherCostItem( (CostItem)destCostItem.Parent );
											}

											if ( payItemMatch != null )
											{
												destCostItemsByPayItem[ destCostItem ] = payItemMatch;
											}

											destCostItems.Add( destCostItem );
											costItemTakeOffMap[ destCostItem ] = info.TakeOffQuantity;
										}
										else
										{
											costItemsCopied.Sort();
											sourceSubCostItems.Sort();

											// The copied and the reproduced sub cost items are
											// paired by position after both lists are sorted. This
											// holds only if both lists have the same length and
											// their default orderings line up item for item.
											for ( int i = 0; i < costItemsCopied.Count; ++i )
											{
												CostItem sourceSubCostItem = (CostItem)costItemsCopied[ i ];
												CostItem destSubCostItem = (CostItem)sourceSubCostItems[ i ];

												// targetCostInfo was sorted with its default
												// ordering and is searched here by a Guid, so the
												// import info type's own comparison must order by
												// UID and accept a Guid; if it does not,
												// BinarySearch finds nothing or throws.
												int index = targetCostInfo.BinarySearch( sourceSubCostItem.UID );

												if ( index >= 0 )
												{
													BidWizardCostItemImportInfo subInfo =
														(BidWizardCostItemImportInfo)targetCostInfo[ index ];

													//
													//  Populate the pay items of a subordinate.
													//

													if ( payItemsByImportInfo != null && subInfo.PayItem != null )
													{
														PayItem matchedPayItem = (PayItem)payItemsByImportInfo[ subInfo.PayItem ];
														if ( matchedPayItem != null )
														{
															destCostItemsByPayItem[ destSubCostItem ] = matchedPayItem;
														}
													}

													//
													//  Populate the imported values of a subordinate.
													//

													costItemTakeOffMap[ destSubCostItem ] = subInfo.TakeOffQuantity;
												}

												//
												//  Populate the pay rules and default properties of a subordinate.
												//

												if ( options.KeepCostItemPayRules )
												{
													destSubCostItem.SetPayRulesBasedOnAnotherCostItem( sourceSubCostItem );
												}
												if ( !options.KeepCostItemDefaultProperties )
												{
													destSubCostItem.SetDefaultPropertiesBasedOnAnotherCostItem( (CostItem)destSubCostItem.Parent );
												}

												destCostItems.Add( destSubCostItem );
											}
										}

										options.AddToReproducedCostItemMap( sourceCostItem, destCostItem );
										// Add throws on a duplicate UID, so each source cost item
										// may appear only once per source job.
										costItemParentMap.Add( info.UID, destCostItem.UID );
									}
								}
							}

							//
							//  Reorder the cost items to be in the same order they were imported in.
							//

							destCostItems.Sort();

							// Pay item links and take-off quantities are applied only after every
							// copy in this job is done, and in destination order, so the locked
							// cost item updates see the finished tree.
							foreach ( CostItem destCostItem in destCostItems )
							{
								PayItem payItem = (PayItem)destCostItemsByPayItem[ destCostItem ];

								if ( payItem != null )
								{
									destCostItem.PayItemUID = payItem.UID;

									if ( destinationJob.PayItemLocked &&
										 payItem.LockedCostItem == null )
									{
										payItem.AttachCostItem( destCostItem );
									}

									if ( destCostItem.IsOwnedByPayItem )
									{
										payItem.UpdateLockedCostItem();
									}
								}

								// A kept take-off quantity wins. The pay quantity is recomputed
								// only in CopyCostItems when pay items are not locked.
								if ( options.KeepCostItemQuantity )
								{
									if ( costItemTakeOffMap.Contains( destCostItem ) )
									{
										double quantity = (double)costItemTakeOffMap[ destCostItem ];
										destCostItem.SetTakeOffQuantity(
											(Quantity)destCostItem.CreateViewDependentValue( "TakeOffQuantity",
                                                quantity, ViewDependentValueType.Normal ), true );
									}
								}
								else if ( options.WizardSubType == WizardSubType.CopyCostItems && !destinationJob.PayItemLocked )
								{
									destCostItem.SetPayQuantity();
								}

								destCostItem.CalculateIsLeaf();
							}

							//
							//  Process task note logging.
							//

							if ( destinationJob.IsTrackingChanges && destCostItems.Count > 0 && AppendTaskNotes( String.Format( "Reproduce Cost Items from '{0}'", jobCode ) ) )
							{
                                ((WorkRequest)BusinessObjectFactory.CurrentWorkRequest).TaskName = mTaskNotesBuilder.ToString();
							}
						}
					}
					finally
					{
						// Dependent assignment reproduction is switched back on before
						// ReproduceDependentAssignments runs, even if the copy loop threw.
						costItemFactory.IsDependentAssignmentReproductionSuppressed( destinationJob, false );
						ReproduceDependentAssignments( destinationJob, options, ref result );
						costItemFactory.LoadSubjectItems( destinationJob, null, true );
					}

					return result;
				}
			}
			finally
			{
				costItemFactory.SavedReproductionInfo.IsInProgress = false;
				ProgressBarDialog.Instance.WorkCompleted();
			}
		}

		#endregion

		#region ReproduceDependentAssignments( ... )

		
		private static void ReproduceDependentAssignments( Job destinationJob, BidWizardOptions options, ref BidWizardResult result )
		{
			// This does nothing without a UID map. A true return means some custom dependent
			// assignments were not reproduced, which is reported to the user.
			if ( options.ReproducedCostItemUidMap != null )
			{
                Job srcDependentJob = Job.LoadJob(options.SourceJobCodeUnassignedCostItems, true, false);

				CostItemFactory factory = CostItemFactory.GetFactory();
				if ( DependentAssignmentFactory.GetFactory().ReproduceDependentAssignments( srcDependentJob, destinationJob,
                    options.ReproducedCostItemUidMap.ToDictionary(e => factory.GetBusinessObject(srcDependentJob, e.Key), e => factory.GetBusinessObject(destinationJob, e.Value))))
                {
                    if ( result == null )
                    {
                        result = new BidWizardResult();
                    }
                    result.AnyCustomDependentAssignmentsNotReproduced = true;
                }
			}
		}

		#endregion

		#region ProcessResult( Job destinationJob, BidWizardResult result )

		private static void ProcessResult( Job destinationJob, BidWizardResult result )
		{
			if ( result != null )
			{
				if ( result.AnyPayItemsNotAddedBecauseOfBudget )
				{
					Utility.MessageBoxShow( string.Format( UIContent.BidWizardMessagePayItemsNotAddedCurrentBudget, CustomTitlesManager.OriginalBudgetTitle ), UIContent.Attention );
				}
				if ( result.AnyCustomDependentAssignmentsNotReproduced )
				{
					Utility.MessageBoxShow( CostItemFactory.GetCopyDependentCustomMessage( destinationJob ), UIContent.Attention );
				}
			}
		}

		#endregion

		#region AddSubsToCostItems()

		
		private bool AddSubsToCostItems()
		{
			bool success = false;

			if ( mOptions.CostItemsToSub.Count == 0 )
			{
				success = true;
			}
			else
			{
				//
				//  Save the list of loaded jobs.
				//

				ArrayList oldJobs = new ArrayList( JobFactory.GetFactory().GetLoadedJobs() );

				try
				{
					//
					//  Load the destination job. No need to sync the destination job because of
					//  the sync request manager.
					//

					Job destinationJob = Job.LoadJob( mOptions.DestinationJobCode );

					if ( destinationJob != null )
					{
                        bool keepTakeOffQuantity = false;
						bool keepPayRules = false;
						bool keepDefaultProperties = false;

                        bool isDetailed = !destinationJob.IsMaintainingCBSStructure;
                        string instructions = UIContent.BidWizardMessageCopyCostItemsOrDetails;

						bool gatherInfo = true;
						CostItemCopyInformationDialog dialog = new CostItemCopyInformationDialog( instructions,
							true, true, true, destinationJob.IsMaintainingCBSStructure, isDetailed, true );

                        //
                        //  Check to see if the user does not want to be prompted if this cost item information is not available.
                        //
                        string templateName = dialog.Name;
                        bool[] templateResponse = UserPreferences.GetUserResponse(templateName);
                        if (templateResponse == null ||
                               templateResponse.Length == 0 ||
                                    (templateResponse.Length > 0 && !templateResponse[0]))
                        {
                            dialog.NeverShowAgain = false;
                            if ( dialog.ShowDialog( mRegisterDialog ?? mMainDialog ) == DialogResult.Cancel )
                            {
                                gatherInfo = false;
                            }
                            else
                            {
                                UserPreferences.SaveUserResponse( templateName, dialog.NeverShowAgain );
                            }
                        }

						if ( gatherInfo )
						{
							Job[] sourceJobs = LoadSourceJobsForAddSubs();
							if ( sourceJobs != null )
							{
								keepTakeOffQuantity = dialog.KeepOriginalQuantities;
								keepPayRules = dialog.KeepOriginalPayRules;
								keepDefaultProperties = dialog.KeepOriginalDefaultProperties;
							
								//
								//  Submit a work request.
								//

								Job[] destinationJobs = { destinationJob };

								IRequest request = BusinessObjectRequestManager.CreateWorkRequest( destinationJobs, sourceJobs, typeof( BidWizard ), "AddSubsToCostItemsWork", false, true, false, false, "@AddSubsToCostItemsWork", mOptions, keepTakeOffQuantity, keepPayRules, keepDefaultProperties);
								BusinessObjectRequestManager.SendRequestCommon( request, null, null );
							
								if ( !oldJobs.Contains( destinationJob ) )
								{
									destinationJob.Save();
								}

								success = true;
							}
						}
					}
				}
				finally
				{
					foreach ( Job job in JobFactory.GetFactory().GetLoadedJobs() )
					{
						//
						//  Reload and close the jobs.
						//

						if ( !oldJobs.Contains( job ) && !job.IsLibraryJob )
						{
							job.Load( false, job.RestrictAccessBidWizard );
							job.Close();
						}
					}
				}
			}

			return success;
		}

		#endregion

		#region LoadSourceJobsForAddSubs()

		
		private Job[] LoadSourceJobsForAddSubs()
		{
			ArrayList sourceJobCodes = new ArrayList();
			foreach ( BidWizardCostItemSubInfo info in mOptions.CostItemsToSub )
			{
				if ( !sourceJobCodes.Contains( info.SourceJobCode ) )
				{
					sourceJobCodes.Add( info.SourceJobCode );
				}
			}

			foreach ( string jobCode in sourceJobCodes )
			{
				if ( !AskPermissionToOpenJob( jobCode ) )
				{
					return null;
				}
			}

			if ( Job.LoadJob( mOptions.DestinationJobCode ) == null )
			{
				return null;
			}

			ArrayList jobs = new ArrayList();

			foreach ( string jobCode in sourceJobCodes )
			{
				Job job = Job.LoadJob( jobCode, false, false );
				if ( job == null )
				{
					return null;
				}

				jobs.Add( job );
			}

			return (Job[])jobs.ToArray( typeof( Job ) );
		}

		#endregion

		#region AddSubsToCostItemsWork( ... )

		
		private static void AddSubsToCostItemsWork( BidWizardOptions options, bool keepTakeOffQuantity, bool keepPayRules, bool keepDefaultProperties)
		{
			//
			//  Get the destination job.
			//

			Job destinationJob = Job.LoadJob( options.DestinationJobCode );

            //
            //  Bypass business rules and dependencies that are not needed to copy cost items.
            //

            bool wasImporting = JobFactory.GetFactory().IsImporting;
            JobFactory.GetFactory().IsImporting = true;

			//
			//  Process task note logging.
			//

			bool needsNotesPrep = destinationJob.IsTrackingChanges&& AppendTaskNotes( String.Format( "Add Subordinates and Cost Details to existing Cost Items" ) );
					
			try
			{
				//
				//  Initialize the progress bar.
				//

				ProgressBarDialog.Instance.Init( options.CostItemsToSub.Count, UIContent.BidWizardProgressTitleAddSubordinates );

				//
				//  Employement cost and unit of measure batch operations.
				//

				CostItemServices.EmploymentFactory.GetFactory().BeginBatchOperation( destinationJob );
				UnitConversionServices.UnitOfMeasureFactory.GetFactory().BeginBatchOperation( destinationJob );

				//
				//  Maintain reproduction info passed to OnCopy_Assign and OnBusinessObjectRefresh.
				//

				CostItemFactory.GetFactory().SavedReproductionInfo.IsInProgress = true;
				CostItemFactory.GetFactory().SavedReproductionInfo.KeepPayRules = keepPayRules;
				CostItemFactory.GetFactory().SavedReproductionInfo.KeepQuantity = keepTakeOffQuantity;
				CostItemFactory.GetFactory().SavedReproductionInfo.KeepDefaultProperties = keepDefaultProperties;

				//
				//  Build a hashtable that will let us find the source and destination cost item
				//  pairs.
				//

				Hashtable costItemMap = new Hashtable();

				foreach ( BidWizardCostItemSubInfo info in options.CostItemsToSub )
				{
					CostItem destCostItem = CostItemFactory.GetFactory().GetCostItem( destinationJob, info.UID );
					Job sourceJob = JobFactory.GetFactory().GetJob( info.SourceJobCode );

					// Only source jobs that are loaded are used. Pairs with a missing source or
					// destination are dropped without notice.
					if ( sourceJob != null && sourceJob.IsLoaded )
					{
						CostItem sourceCostItem = CostItemFactory.GetFactory().GetCostItem( sourceJob, info.SourceUID );

						if ( sourceCostItem != null &&
							 destCostItem != null )
						{
							// Hashtable.Add throws when two entries target the same destination
							// cost item.
							costItemMap.Add( destCostItem, sourceCostItem );
						}
					}
				}

				//
				//  Sort the dest cost items so when they are copied over they are in the same
				//  order as they appear in the destination job.
				//

				ArrayList costItems = new ArrayList( costItemMap.Keys );
				costItems.Sort();

				//
				//  Copy the dest cost items.
				//

				foreach ( CostItem destCostItem in costItems )
				{
					CostItem sourceCostItem = (CostItem)costItemMap[ destCostItem ];

					//
					//  Update the progress bar with a step.
					//

					ProgressBarDialog.Instance.Step( string.Format(
						UIContent.BidWizardProgressStepAddSubordinates, sourceCostItem.WbsCode ) );

					// When both sides are leaves, the details are copied. When the source has
					// children, each child is copied under the destination. When only the
					// destination has children, the source itself is copied under it.
					if ( sourceCostItem.ChildCostItems.Length == 0 &&
						 destCostItem.ChildCostItems.Length == 0 )
					{
						//
						//  Copy the details from one cost item to another.
						//

						destCostItem.CopyDetailsFromAnotherCostItem( sourceCostItem, true );
					}
					else
					{
						if ( keepPayRules )
						{
							destCostItem.SetPayRulesBasedOnAnotherCostItem( sourceCostItem );
						}
						if ( !keepDefaultProperties )
						{
							destCostItem.SetDefaultPropertiesBasedOnAnotherCostItem( (CostItem)destCostItem.Parent );
						}

						if ( sourceCostItem.ChildCostItems.Length == 0 )
						{
							sourceCostItem.CopyTo( destCostItem );
						}
						else
						{
							//
							//  Copy the details of from one cost item to another.
							//

							foreach ( CostItem indirectCostItem in sourceCostItem.ChildCostItems )
							{
								indirectCostItem.CopyTo( destCostItem);
							}
						}
					}
				}
			}
			finally
			{
				//
				//  Process task note logging.
				//

				if ( needsNotesPrep )
				{
                    ((WorkRequest)BusinessObjectFactory.CurrentWorkRequest).TaskName = mTaskNotesBuilder.ToString();
				}

                //
				//  Unit of measure and employment cost batch operations.
				//

                UnitConversionServices.UnitOfMeasureFactory.GetFactory().EndBatchOperation( destinationJob );
				CostItemServices.EmploymentFactory.GetFactory().EndBatchOperation( destinationJob );

				//
				//  Work is completed.
				//

				ProgressBarDialog.Instance.WorkCompleted();
				CostItemFactory.GetFactory().SavedReproductionInfo.IsInProgress = false;
                JobFactory.GetFactory().IsImporting = wasImporting;
            }
		}

		#endregion

		#region SetupJobLookUpEdit( ... )

		
		internal void SetupJobLookUpEdit( DevExpress.XtraEditors.LookUpEdit editor,
			EventHandler editValueChangedHandler, string defaultJobCode, bool excludeDestination )
		{
			SetupJobLookUpEdit( editor.Properties, editValueChangedHandler, defaultJobCode, excludeDestination );
			if( defaultJobCode != null && defaultJobCode != string.Empty )
			{
				editor.EditValue = defaultJobCode;
			}
		}

		
		internal void SetupJobLookUpEdit( RepositoryItemLookUpEdit editor,
			EventHandler editValueChangedHandler, string defaultJobCode, bool excludeDestination)
		{
            //
            //  Code Column
            //
                        
  			editor.Columns.Add(new LookUpColumnInfo("Code", 25,
                JobFactory.GetFactory().GetColumnInfo("Code").CleanCaption));

            //
			//  Initalize the editor.
			//

			editor.NullText = UIContent.BidWizardLookupTextSelectSourceJob;
			editor.DataSource = GetJobsView( excludeDestination );
			editor.ValueMember = "Code";
			editor.DisplayMember = "Code";
			editor.SearchMode = DevExpress.XtraEditors.Controls.SearchMode.AutoComplete;

            //
			//  Wire edit value changed.
			//

			if( editValueChangedHandler != null )
			{
				editor.EditValueChanged += editValueChangedHandler;
			}
			editor.KeyDown += new KeyEventHandler( HandleLookUpKeyDown );
			editor.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler( HandleLookUpButtonClick );
			editor.QueryPopUp += new CancelEventHandler( HandleLookUpQueryPopUp );
		}

		
		private BusinessObjectView GetJobsView( bool excludeDestination )
		{
			//
			//  Create the data source filter.
			//

			BusinessObjectView rtn = new BusinessObjectView( BidMaster.Instance,
				JobFactory.GetFactory(), true );
			Filter filter = new Filter();

			//
			//  Do not show the HDLibrary job.
			//

			filter.AddCondition( "Code", DataAccess.Condition.OperatorType.NOT_EQUAL, "HDLibrary" );

			//
			//  Do not show the destination if needed.
			//

			if ( mOptions.WizardType != WizardType.NewJob && excludeDestination )
			{
				filter.AddCondition( "Code", DataAccess.Condition.OperatorType.NOT_EQUAL, mOptions.DestinationJobCode );
			}

			//
			//  Initialize the data source.
			//

			rtn.SetRawFilter( filter );
			rtn.Sort = "Code ASC";
			rtn.ResetItems();

			return rtn;
		}

		
		private void HandleLookUpKeyDown( object sender, KeyEventArgs e )
		{
			if ( e.KeyCode == Keys.F4 )
			{
				HandleLookUpButtonClick( sender, null );
			}
			else if ( e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back )
			{
				((DevExpress.XtraEditors.LookUpEdit)sender).EditValue = null;
			}
		}

		
		internal bool VerifyJobLookUpEditValue( DevExpress.XtraEditors.LookUpEdit lookup )
		{
			return VerifyJobLookUpEditValue( lookup, (string)lookup.EditValue );
		}

		
		private bool VerifyJobLookUpEditValue( DevExpress.XtraEditors.LookUpEdit lookup, string jobCode )
		{
			return VerifyJobLookUpEditValue( lookup, JobFactory.GetFactory().GetJob( jobCode ) );
		}

		
		private bool VerifyJobLookUpEditValue( DevExpress.XtraEditors.LookUpEdit lookup, Job job )
		{
			bool success = false;

			if ( job != null )
			{
				if ( !AskPermissionToOpenJob( job.Code ) )
				{
					lookup.EditValue = null;
				}
				else if ( job.IsUpgradeNeeded )
				{
					lookup.EditValue = null;
					ErrorHandler.Instance.ShowError( UIContent.JobUpgradeRequiredTitle, string.Format( UIContent.JobUpgradeRequired, job.Code, CommonStrings.Tokens.Components.ProductNameEstimate ) );
				}
				else if ( !job.IsUpgradeNeeded )
				{
					lookup.EditValue = job.Code;
					success = true;
				}
			}

			return success;
		}

		
		private void HandleLookUpButtonClick( object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e )
		{
			LookUpEdit lookup = (LookUpEdit)sender;
			Filter oldFilter = (Filter)((BusinessObjectView)((RepositoryItemLookUpEdit)lookup.Properties).DataSource).RawFilter?.Clone();
			bool isShowTemplateJobs = JobRegisterDialog.ShowTemplateJobs;

			try
			{
				JobRegisterDialog.ShowTemplateJobs = true;
				SelectionRegister register = DialogManager.Instance.ShowSelectionRegisterDialog(
					BidMaster.Instance, JobFactory.GetFactory(), false,((Control)sender).FindForm(), oldFilter );

				if ( register.Cancelled )
				{
					return;
				}

				Job job = (Job)register.SelectedRow;
				VerifyJobLookUpEditValue( lookup, job.Code );
			}
			finally
			{
				JobRegisterDialog.ShowTemplateJobs = isShowTemplateJobs;
			}
		}

		
		/// <summary>
		/// The drop-down is always suppressed. Jobs are picked through the selection register
		/// instead.
		/// </summary>
		private void HandleLookUpQueryPopUp( object sender, CancelEventArgs e )
		{
			e.Cancel = true;
		}

		#endregion

		#region AskPermissionToOpenJob( string code )

		
		/// <summary>
		/// An unknown job code is treated as a refusal.
		/// </summary>
		private static bool AskPermissionToOpenJob( string code )
		{
			Job job = JobFactory.GetFactory().GetJob( code );
			if( job != null )
			{
				return job.AskPermissionToOpenJob( job.RestrictAccessBidWizard );
			}

			return false;
		}

		#endregion
	}

	#endregion
}
