using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data;
using System.Linq;

using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Repository;

using TalvoNix.JobServices;
using TalvoNix.DataAccess;

using TalvoNix.CostItemServices;
using TalvoNix.UserInterface;
using TalvoNix.PayItemServices.GUI;
using TalvoNix.NetworkServices.Common;
using TalvoNix.JobServices.GUI;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.Alternates
{
	/// <summary>
	/// Factory for the job's alternates. The base alternate (Alternate.BaseCode) is the one kept
	/// when a job is copied bare-bones, and it is created on upgrade when an old job has no rows.
	/// </summary>
	public class AlternateFactory : BusinessObjectFactory, IBareBonesFactory
	{
		#region Static Members
		
		private static readonly AlternateFactory mInstance = new AlternateFactory();
		
		/// <summary>
		/// Must run before any job is loaded, because it subscribes the singleton to pay item, cost
		/// item and request events that are never unsubscribed here.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new Alternate(), "Alternates");

            // Each pair maps the stored value "BASE" to its localized text, so the base row shows
            // in the user's language while "BASE" stays the stored value.
            mInstance.AddLocalizedColumnValues(Alternate.CODE_COLUMN, new string[] { "BASE", UIContent.AlternateBaseCode });
            mInstance.AddLocalizedColumnValues(Alternate.DESCRIPTION_COLUMN, new string[] { "BASE", UIContent.AlternateBaseDescription });

			PayItemFactory.GetFactory().PreProcessDataColumnChanges += mInstance.HandlePreProcessPayItemDataColumnChanges;		
			CostItemFactory.GetFactory().PreProcessDataColumnChanges += mInstance.HandlePreProcessCostItemDataColumnChanges;

			BusinessObjectRequestProcessor.Instance.AfterWorkRequest += mInstance.HandleAfterWorkRequest; 
		}
		
		#endregion
		
		#region Protected Constructor
		
		/// <summary>
		/// Codes of jobs that received inactive alternates during a copy. HandleAfterWorkRequest
		/// shows one notice per code and then clears the set, so a HashSet makes sure the same job
		/// is reported only once per request.
		/// </summary>
		internal HashSet<string> mInactiveAlternatesCopiedJobCodes = new HashSet<string>();
		const string PromptActivateAlternateScenarioResponseCode = "PromptActivateAlternateScenario";
		
		protected AlternateFactory()
		{
		}

		#endregion

		#region Protected Internal Helper Classes

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand( string code )
			{
				mColumnValues[Alternate.CODE_COLUMN] = code;
			}
		}
		
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private string mCode;
			
			public CreateCommand( Job job, string code )
			{
				mJob = job;
				mCode = code;
			}
			
			protected Job GetJob()
			{
				return mJob;
			}
			
			protected string GetCode()
			{
				return mCode;
			}
			
			public override BusinessObject NewBusinessObject( BusinessObjectFactory factory )
			{
				return ( new Alternate( mJob, mCode, (AlternateFactory) factory ) );
			}
		}
		
		#endregion
		
		#region Public Static Methods
		
		public static AlternateFactory GetFactory()
		{
			return mInstance;
		}
		
		#endregion
		
		#region Public overrides
		
		public override Type GetRegisterDialogType()
		{
			return typeof( StandardRegisterDialog );
		}
		
		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}
		
		protected override IEnumerable<BusinessObject> GetBusinessObjectsToClone( Job sourceJob, bool bareBones, bool overwrite )
		{
			if ( bareBones )
			{
				// A bare-bones copy carries only the base alternate. If the source job has no base
				// row, the array holds a single null element.
				return new BusinessObject[] { GetBusinessObject( sourceJob, Alternate.CODE_COLUMN, Alternate.BaseCode ) };
			}
			else
			{
				return base.GetBusinessObjectsToClone( sourceJob, bareBones, overwrite );
			}
		}

		private void HandleAfterWorkRequest( IRequest request )
		{
			// Runs after every work request. The set is cleared only after all notices are shown,
			// so codes added during one request are reported together.
			if ( mInactiveAlternatesCopiedJobCodes.Count > 0 )
			{
				foreach ( string jobCode in mInactiveAlternatesCopiedJobCodes )
				{
					BubbleHelp.Show( "AlternatesCopiedAsInactive", string.Format( UIContent.AlternateFactoryWarningAlternateCopyInactive, jobCode ), null );
				}

				mInactiveAlternatesCopiedJobCodes.Clear();
			}
		}

		public override void PostJobLoaded( Job job )
		{
			base.PostJobLoaded( job );

			// These subscriptions are per job and are removed in HandleJobClosing, so stale
			// handlers do not fire for closed jobs.
			CostItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler( job, HandleCostItemsChanged );
			AlternateOverrideCostItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler( job, HandleOverrideCostItemsChanged );
		}

		public override void HandleJobClosing( Job job )
		{
			AlternateOverrideCostItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler( job, HandleOverrideCostItemsChanged );
			CostItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler( job, HandleCostItemsChanged );

			base.HandleJobClosing( job );
		}

		public override void HandleJobReady( Job job )
		{
			base.HandleJobReady( job );
		}

		private void HandleCostItemsChanged( BusinessObjectsChangedEventArgs args )
		{
			// With only one alternate (normally the base), there are no other alternate totals to
			// keep current, so the recalculation is skipped.
			if ( GetBusinessObjectsCount( args.Job ) == 1 )
			{
				return;
			}

			// Controls on Alternate grid register that need to be updated as a result of cost items being changed.
			var totalCostUidsToUpdate = args.CreatedArgsList
					.OfType<BusinessObjectCreatedEventArgs>()
					.Select( x => (CostItem) x.CreatedObject )
					.Where( x => x.AlternateUID != Guid.Empty && x.IsCBSItem )
					.Select( x => x.AlternateUID )
				.Concat( args.DeletedArgsList
					.OfType<BusinessObjectDeletedEventArgs>()
					.Select( x => (CostItem) x.DeletedObject )
					.Where( x => x.AlternateUID != Guid.Empty && x.IsCBSItem )
					.Select( x => x.AlternateUID ) )
				.Concat( args.UpdatedArgsList
					.OfType<BusinessObjectUpdatedEventArgs>()
					.Where( x => ( (CostItem) x.UpdatedObject ).IsCBSItem )
					.SelectMany( x =>
					{
						// When the alternate changes, both the old and the new alternate must be
						// recalculated, because the item leaves one sum and joins the other.
						// Guid.Empty stands for "no alternate" and is dropped.
						if ( x.IsChanged( CostItem.ALTERNATE_UID_COLUMN ) )
						{
							// If alternate is being added/removed/changed on an item then we need to update the total cost since it directly sums these items.
							return ( new Guid[] { (Guid) x.GetOldValue( CostItem.ALTERNATE_UID_COLUMN ), 
													(Guid) x.GetNewValue( CostItem.ALTERNATE_UID_COLUMN ) } ).Where( uid => uid != Guid.Empty );
						}
						else if ( x.IsChanged( CostItem.TOTAL_COST_COLUMN ) && !Guid.Empty.Equals( x.UpdatedObject.GetColumnGuid( CostItem.ALTERNATE_UID_COLUMN ) ) )
						{
							// If total cost is changed on items that specify an alternate, then that alternate has to be updated.
							return ( new Guid[] { x.UpdatedObject.GetColumnGuid( CostItem.ALTERNATE_UID_COLUMN ) } );
						}

						// Updates to other columns do not affect any alternate total.
						return ( new Guid[] { } );
					} ) ).Distinct().OrderBy( x => x ).ToList();

			// Controls on Alternate grid register that need to be updated as a result of cost items being changed in override alternates.
			// NOTE: This does not need to include deletes or additions to CBS or CAS items since if cost items are manipulated then there will be 
			// no differences between the alternates.  Only changes to the total cost could indicate a potential change in differences.
			var overrideTotalCostUidsToUpdate = args.UpdatedArgsList
					.OfType<BusinessObjectUpdatedEventArgs>()
					.Where( x => x.IsChanged( CostItem.TOTAL_COST_COLUMN ) )
					.Select( x => (CostItem) x.UpdatedObject )
					.Where( x => x.IsCBSItem )
					.SelectMany( x => x.GetOverridingAlternateUIDs() ) 
				.Distinct().OrderBy( x => x ).ToList();

			// Distinct ensures each alternate is recalculated once per event even if many items
			// touched it. The ordering gives a stable update sequence. The batch groups every
			// recalculation into one cost item batch.
			if ( ( totalCostUidsToUpdate.Count > 0 || overrideTotalCostUidsToUpdate.Count > 0 ) )
			{
				using ( new BatchHelper( args.Job, this ) )
				{
					foreach ( var alternateUid in totalCostUidsToUpdate )
					{
						var alternate = GetAlternate( args.Job, alternateUid );
						if ( alternate != null )
						{
							alternate.UpdateAlternateTotalCost();
						}
					}

					foreach ( var alternateUid in overrideTotalCostUidsToUpdate )
					{
						var alternate = GetAlternate( args.Job, alternateUid );
						if ( alternate != null )
						{
							alternate.UpdateOverrideTotalCost();
						}
					}
				}
			}
		}

		private void HandleOverrideCostItemsChanged( BusinessObjectsChangedEventArgs args )
		{
			// Same single-alternate shortcut as in HandleCostItemsChanged.
			if ( GetBusinessObjectsCount( args.Job ) == 1 )
			{
				return;
			}

			// Controls on Alternate grid register that need to be updated as a result of override cost items being added or deleted.
			var overrideTotalCostUidsToUpdate = args.CreatedArgsList
					.OfType<BusinessObjectCreatedEventArgs>()
					.Select( x => ( (AlternateOverrideCostItem) x.CreatedObject ).AlternateUID )
				.Concat( args.DeletedArgsList
					.OfType<BusinessObjectDeletedEventArgs>()
					.Select( x => ( (AlternateOverrideCostItem) x.DeletedObject ).AlternateUID ) )
				.Distinct().OrderBy( x => x ).ToList();

			// Only creates and deletes are gathered here. Updates to override rows are not handled
			// by this method.
			if ( overrideTotalCostUidsToUpdate.Count > 0 )
			{
				using ( new BatchHelper( args.Job, this ) )
				{
					foreach ( var alternateUid in overrideTotalCostUidsToUpdate )
					{
						var alternate = GetAlternate( args.Job, alternateUid );
						if ( alternate != null )
						{
							// The base alternate may or may not need to be recalculated.  If a row is added to remove an item, then the total cost of the cost items
							// that are being removed need to be added to the base alternate.  If a row is the result of an item being added to the override, then
							// the total cost is already calculated when there is no alternate assigned.
							alternate.UpdateOverrideTotalCost();
						}
					}
				}
			}
		}

		/// <summary>
		/// Batching alternates also batches cost items, because recalculating totals reads and
		/// changes cost item data.
		/// </summary>
		protected override void BeginBatchOperationEx( Job job )
		{
			CostItemFactory.GetFactory().BeginBatchOperation( job );
		}

		protected override void EndBatchOperationEx( Job job )
		{
			CostItemFactory.GetFactory().EndBatchOperation( job );
		}

		private void HandlePreProcessPayItemDataColumnChanges( Job job, string columnName, ArrayList columnChangeInfos, System.ComponentModel.CancelEventArgs e )
		{
			HandlePreProcessAlternateItemDataColumnChanges( job, PayItemFactory.GetFactory(), columnName, columnChangeInfos, e );
		}

		private void HandlePreProcessCostItemDataColumnChanges( Job job, string columnName, ArrayList columnChangeInfos, System.ComponentModel.CancelEventArgs e )
		{
			HandlePreProcessAlternateItemDataColumnChanges( job, CostItemFactory.GetFactory(), columnName, columnChangeInfos, e );
		}

		private void HandlePreProcessAlternateItemDataColumnChanges( Job job, BusinessObjectFactory itemFactory, string columnName, ArrayList columnChangeInfos, System.ComponentModel.CancelEventArgs e )
		{
			// Only a change to the alternate assignment column needs validation. Other columns
			// pass through untouched.
			if ( columnName == CostItem.ALTERNATE_UID_COLUMN )
			{
				// Questioning is batched so repeated prompts are grouped across all changed items.
				// The finally block always closes the batch, even when the loop returns early on a
				// cancel.
				itemFactory.BeginBatchQuestioning( job );

				try
				{
					foreach ( ColumnChangeInfo columnChangeInfo in columnChangeInfos )
					{
						IAlternateItem item = (IAlternateItem) itemFactory.GetBusinessObject( job, columnChangeInfo.mBusinessObjectUID );

						if ( item != null )
						{
							// A proposed value that is null or not a Guid is treated as clearing
							// the assignment, and clearing always validates.
							Guid alternateUid = Guid.Empty;

							if ( columnChangeInfo.mProposedValue is Guid )
							{
								alternateUid = (Guid) columnChangeInfo.mProposedValue;
							}

							// Prompts and errors are shown only when not on the business object
							// thread. One failing item cancels the whole change.
							if ( !ValidateAlternateAssignment( alternateUid, item, !IsBusinessObjectThread ) )
							{
								e.Cancel = true;
								return;
							}
						}
					}
				}
				finally
				{
					itemFactory.EndBatchQuestioning( job );
				}
			}
		}

		protected override bool PreProcessDataColumnEvents( Job job, string columnName, ArrayList columnChangeInfos )
		{
			bool isActivatingAlternates = false;

			if ( columnName == Alternate.IS_ACTIVE_COLUMN )
			{
				foreach ( ColumnChangeInfo columnChangeInfo in columnChangeInfos )
				{
					var alternate = GetAlternate( job, columnChangeInfo.mBusinessObjectUID );
					if ( alternate != null )
					{
						object newIsActiveValue = columnChangeInfo.mProposedValue;

						// Wants to deactivate alternate...
						if ( false.Equals( newIsActiveValue ) && !ValidateAlternateDeactivate( alternate, !IsBusinessObjectThread ) )
						{
							return ( false );
						}

						// Wants to activate alternate...
						if ( true.Equals( newIsActiveValue ) )
						{
							isActivatingAlternates = true;

							if ( !ValidateAlternateActivate( alternate, !IsBusinessObjectThread ) )
							{
								return ( false );
							}
						}
					}
				}
			}

			bool shouldActivate = base.PreProcessDataColumnEvents( job, columnName, columnChangeInfos );

			// The confirmation is asked once for the whole change, and only after base processing
			// succeeds, so a failed change never prompts.
			if ( shouldActivate && isActivatingAlternates && !IsBusinessObjectThread )
			{
				// Prompt user about activating...
				shouldActivate = PromptAlternateActivate( job );
			}

			return ( shouldActivate );
		}

		internal bool PromptAlternateActivate( Job job )
		{
			bool shouldActivate = true;

			// The prompt appears only when a user can answer on the GUI thread and the job has pay
			// items. Otherwise activation proceeds.
			if ( UIHelper.IsUserInteractionAllowed && !GuiThreadInvoker.InvokeRequired && PayItemFactory.GetFactory().GetBusinessObjectsCount( job ) > 0 )
			{
				bool[] responseCodeResponse = UserPreferences.GetUserResponse( PromptActivateAlternateScenarioResponseCode );
				// A stored response for this code skips the prompt, and the stored answer is used.
				if ( ( responseCodeResponse != null ) && responseCodeResponse.Length > 0 )
				{
					shouldActivate = responseCodeResponse[0];
				}
				else
				{
					shouldActivate = BusinessObjectManager.Instance.GetConfirmationFromUser( PromptActivateAlternateScenarioResponseCode, UIContent.PromptActivateAlternateScenario, null, true, true, false );
				}
			}

			return ( shouldActivate );
		}

		internal bool ValidateAlternateActivate( Alternate alternate, bool showPromptsAndErrors )
		{
			// Once the original budget is established, alternates cannot be activated.
			// CreateBusinessObject enforces the same rule for new rows.
			if ( alternate.JobAttachedTo.IsOriginalBudgetEstablished )
			{
				return ( false );
			}

			var overrideCostItems = AlternateOverrideCostItemFactory.GetFactory().GetAlternateOverrideItems( alternate );
			var overridePayItems = AlternateOverridePayItemFactory.GetFactory().GetAlternateOverrideItems( alternate );
			// Activation affects the items the alternate overrides, both directly overridden cost
			// items and the cost items under overridden pay items. Union removes duplicates.
			var allItems = overrideCostItems.Select( x => x.Item ).Union( overridePayItems.Select( x => x.Item ).SelectMany( x => x.CostItems.OfType<CostItem>() ) ).ToList();

			return ( CostItemFactory.GetFactory().ValidateSuspendCostItems( allItems, false, showPromptsAndErrors ) ); // Call not batch aware
		}

		internal bool ValidateAlternateDeactivate( Alternate alternate, bool showPromptsAndErrors )
		{
			// Deactivation affects the items assigned to this alternate, not the items it
			// overrides. Pay items contribute their cost items.
			var allCostItems = CostItemFactory.GetFactory().GetBusinessObjects( alternate.JobAttachedTo, CostItem.ALTERNATE_UID_COLUMN, alternate.UID ).OfType<CostItem>();
			var allPayItems = PayItemFactory.GetFactory().GetBusinessObjects( alternate.JobAttachedTo, PayItem.ALTERNATE_UID_COLUMN, alternate.UID ).OfType<PayItem>();
			var allItems = allCostItems.Union( allPayItems.SelectMany( x => x.CostItems.OfType<CostItem>() ) ).ToList();

			// Validate that resources are all clean on all items involved.
			return ( CostItemFactory.GetFactory().ValidateSuspendCostItems( allItems, false, showPromptsAndErrors ) ); // Call not batch aware
		}

		internal bool ValidateAlternateAssignment( Guid alternateUid, IAlternateItem item, bool showPromptsAndErrors )
		{
			// If there is no alternate assignment, or no item assigned at all... then nothing to validate.
			if ( alternateUid == Guid.Empty || item == null )
			{
				return ( true );
			}

			// An unknown alternate UID is rejected rather than treated as no assignment.
			var toAssignAlternate = GetAlternate( item.JobAttachedTo, alternateUid );
			if ( toAssignAlternate == null )
			{
				return ( false );
			}

			// If item is cost item, then validate that an override has not already ben created involing these items.
			if ( item is CostItem && !AlternateOverrideCostItemFactory.GetFactory().ValidateAlternateAssignmentOverrideCircularReferences( toAssignAlternate, (CostItem) item, showPromptsAndErrors ) )
			{
				return ( false );
			}

			// Same goes for pay items...
			if ( item is PayItem && !AlternateOverridePayItemFactory.GetFactory().ValidateAlternateAssignmentOverrideCircularReferences( toAssignAlternate, (PayItem) item, showPromptsAndErrors ) )
			{
				return ( false );
			}

			// Suspend things that might need suspending...
			if ( !toAssignAlternate.IsActive )
			{
				if ( !ValidateSuspendAlternateItems( new IAlternateItem[] { item }, showPromptsAndErrors ) )
				{
					return ( false );
				}
			}

			return ( true );
		}

		internal bool ValidateSuspendAlternateItems( IEnumerable<IAlternateItem> items, bool showPromptsAndErrors )
		{
			// Get the cost items from the pay items, no complex cost items in costing!
			var allItems = items.SelectMany( x =>
			{
				if ( x is CostItem )
				{
					return ( new CostItem[] { (CostItem) x } );
				}
				else
				{
					// Any item that is not a CostItem is assumed to be a PayItem. Another
					// IAlternateItem type would throw on this cast.
					return ( ( (PayItem) x ).CostItems.OfType<CostItem>() );
				}
			} );

			// Validate that resources are all clean on all items involved.
			return ( CostItemFactory.GetFactory().ValidateSuspendCostItems( allItems, false, showPromptsAndErrors ) ); // Call not batch aware
		}

		private void ShowValidationError( string error )
		{
			ShowValidationError( error, null );
		}

		private void ShowValidationError( string error, string detail )
		{
			// Errors are suppressed off the GUI thread, when no user interaction is allowed, and
			// during undo, where the change replays a state that was already validated.
			if ( GuiThreadInvoker.InvokeRequired || !UIHelper.IsUserInteractionAllowed || BusinessObjectRequestProcessor.IsCurrentRequestUndoRequest )
			{
				return;
			}

			ErrorHandler.Instance.ShowError( string.Format( "{0}.  {1}", UIContent.OperationProhibited, error ), detail );
		}

		protected override BusinessObject CreateDefaultBusinessObject( Job job )
		{
			return ( CreateAlternate( job, "" ) );
		}
		
		public Alternate CreateAlternate( Job job, string code )
		{
			return ( (Alternate) CreateBusinessObject( job, new CreateCommand( job, code ), new GetCommand( code ) ) );
		}
		
		public Alternate GetBaseAlternate( Job job )
		{
			return GetAlternate( job, Alternate.BaseCode );
		}
		
		public Alternate GetAlternate( Job job, string code )
		{
			return ( (Alternate) GetBusinessObject( job, Alternate.CODE_COLUMN, code ) );
		}
		
		public Alternate GetAlternate( Job job, Guid UID )
		{
			return ( (Alternate) GetBusinessObject( job, UID ) );
		}

		public ICollection<Alternate> GetActiveAlternates( Job job )
		{
			return ( GetBusinessObjects( job, Alternate.IS_ACTIVE_COLUMN, true ).OfType<Alternate>().ToList() );
		}

		protected override BusinessObject CreateBusinessObject( Job job, object[] columnValues, ArrayList defaultParents, 
															    string columnName, object proposedValue )
		{
			if ( columnName == Alternate.IS_ACTIVE_COLUMN )
			{
				// A new alternate cannot start active after the original budget is established.
				// The value is forced to false instead of rejecting the create.
				if ( true.Equals( proposedValue ) && job.IsOriginalBudgetEstablished )
				{
					proposedValue = false;
				}
			}

			return ( base.CreateBusinessObject( job, columnValues, defaultParents, columnName, proposedValue ) );
		}

		protected override BusinessObject CreateExistingBusinessObject( Job job, object[] columnValues )
		{
			return ( new Alternate( job, columnValues, this ) );
		}

		protected override void RestoreDeletedObjects( System.Collections.ArrayList undeleteInfos )
		{
			// All infos are assumed to belong to one job. The list must not be empty.
			Job job = ((UndeleteInfo) undeleteInfos[0]).Job;

			// Every factory touched by the restore is batched together, so the recalculations
			// below run once the batch closes.
			using ( new BatchHelper( job, this, CostItemFactory.GetFactory(), AlternateOverridePayItemFactory.GetFactory(), AlternateOverrideCostItemFactory.GetFactory() ) )
			{
				foreach ( UndeleteInfo undeleteInfo in undeleteInfos )
				{
					// A fresh alternate is created and then filled from the deleted values. Its
					// UID is what the children must point to, so the keys are rewritten before the
					// children are restored.
					Alternate alternate = CreateAlternate( job, string.Empty );
					RestoreDeletedObjectCore( alternate, undeleteInfo, false );

					// Set foreign keys on children
					foreach ( UndeleteInfo childUndeleteInfo in undeleteInfo.ChildUndeleteInfos )
					{
						childUndeleteInfo.ColumnValues[childUndeleteInfo.Factory.GetColumnInfo( CostItem.ALTERNATE_UID_COLUMN ).mColumnIndex] = alternate.UID;
					}

					// Children are restored only after the parent exists, and each factory
					// receives only its own infos.
					AlternateOverrideCostItemFactory.GetFactory().RestoreDeletedObjectsInternal( undeleteInfo.ChildUndeleteInfos.Where( x => x.Factory == AlternateOverrideCostItemFactory.GetFactory() ) );
					AlternateOverridePayItemFactory.GetFactory().RestoreDeletedObjectsInternal( undeleteInfo.ChildUndeleteInfos.Where( x => x.Factory == AlternateOverridePayItemFactory.GetFactory() ) );

					// Also force recalc...
					alternate.UpdateAlternateTotalCost();
					alternate.UpdateOverrideTotalCost();
				}
			}
		}
		
		public override string ToString()
		{
			return "Alternate";
		}

		protected override void UpgradeData( Job job, string originalVersionNumber, bool isInternalRelease, DataTable table )
		{
			// If there is no base alternate in system, then add one...
			if ( BidBuildVersion.IsVersionOlder( originalVersionNumber, "15.0.0.5" ) && table.Rows.Count == 0 )
			{
				DataRow row = table.NewRow();
				row["UID"] = Guid.NewGuid();
				row[Alternate.IS_ACTIVE_COLUMN] = true;
				row[Alternate.CODE_COLUMN] = Alternate.BaseCode;
				row[Alternate.DESCRIPTION_COLUMN] = "BASE";
				table.Rows.Add( row );
			}
		}

		#endregion
	}
}
