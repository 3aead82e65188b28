using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.MsProjectIntegration.GUI;
using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.Common;
using Microsoft.Office.Interop.MSProject;

namespace TalvoNix.MsProjectIntegration
{
	public partial class MsProjectArbitrator
	{
		// MS Project fields
		private const PjField MsProjectFieldUid = PjField.pjTaskText9;
		private const PjField MsProjectFieldHiddenSort = PjField.pjTaskText10;
		private const PjField MsProjectFieldWbsCode = PjField.pjTaskText1;
		private const PjField MsProjectFieldCode = PjField.pjTaskText2;
		private const PjField MsProjectFieldDescription = PjField.pjTaskName;
		private const PjField MsProjectFieldDays = PjField.pjTaskDuration;
		private const PjField MsProjectFieldEarlyStart = PjField.pjTaskEarlyStart;
		private const PjField MsProjectFieldEarlyFinish = PjField.pjTaskEarlyFinish;
		private const PjField MsProjectFieldLateStart = PjField.pjTaskLateStart;
		private const PjField MsProjectFieldLateFinish = PjField.pjTaskLateFinish;
		private const PjField MsProjectFieldActualStart = PjField.pjTaskActualStart;
		private const PjField MsProjectFieldActualFinish = PjField.pjTaskActualFinish;
		private const PjField MsProjectFieldStart = PjField.pjTaskStart;
		private const PjField MsProjectFieldFinish = PjField.pjTaskFinish;

		// MS Project fields without enums
		private const int PjFieldTaskDurationText = 188744967;

		// Other MS Project constants
		private const string MsProjectFieldHiddenSortString = "Text10";
		private const int MaxProjectTextLength = 255;

		// Singleton instance
		static private MsProjectArbitrator mInstance;

		// .NET objects
		private Microsoft.Office.Interop.MSProject.Application mProjectApp;

		private CultureInfo mProjectDurationCulture;

		// State of MS Project
		private bool mWasDisplayingAlerts;
		private bool mWasVisible;
		private bool mDisposing;

		// Is currently closing the current project
		private bool mIsCloseCurrentProjectInvoked;

		// Is currently handling the application close
		private bool mIsHandleApplicationCloseInvoked;

		// Is currently synchronizing project
		private bool mIsSynchronizing;

		// Dialog controller
		private MsProjectUIController mUIController;

		// Cost item factory
		private CostItemFactory mCostItemFactory;

		// Code / Description pairs for each column
		private Microsoft.Office.Interop.MSProject.PjField[] mPjCostFields;

		// Parameterless method to delagate to when handling outstanding MsProject business object events.
		private MethodInvoker mHandleOutstandingEventsInvoker;

		// Events for Job conversation management
		private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mCostItemsUpdatedHandler;
		private BusinessObjectFactory.BusinessObjectsCreatedEventHandler mCostItemsCreatedHandler;
		private BusinessObjectFactory.BusinessObjectsDeletedEventHandler mCostItemsDeletedHandler;
		private CostItemFactory.CostItemLevelChangedEventHandler mCostItemLevelChangedHandler;
		private CostItemFactory.CostItemsMovedEventHandler mCostItemsMovedHandler;
		private ChangeDateFieldHandler mChangeDateFieldInvoker;

		private delegate void ChangeDateFieldHandler( CostItem costItem, string field, object bidValue, string invocationKey );

		// Is this class able to respond to Project events.  (See MSAxIntegTwoCSharpJobsApp)
		// Must always call EnableProjectEvents/DisableProjectEvents Atomically
		private bool mEventsEnabled;

		static private readonly object mEmpty = System.Reflection.Missing.Value;

		// Key is Job business object, value is MS Project and custom properties
		// Parity exists between MS Project COM objects and MSAdapter wrappers on .NET objects
		private Hashtable mJobsByProject = new Hashtable();
		private Hashtable mProjectsByJob = new Hashtable();
		private Hashtable mTasks = new Hashtable();
		private Hashtable mCostCategories = new Hashtable();

		// Mapping from fieldName (wbsCode/code/etc.) to field enumeration value
		private Hashtable mFieldsToRead = new Hashtable();
		private Hashtable mFieldsToWrite = new Hashtable();

		// MS Project fields whose values cannot be overridden
		private ArrayList mReadOnlyFields = new ArrayList();

		// business object fields that include the business object core control's function
		// GetTimeText.  these field names must either be date fields (due to company data
		// format locale settings) or duration fields with time suffix (to support establishing
		// the hidden sort order of tasks internally.
		private ArrayList mDateFields = new ArrayList();

		// Container for recording notification of changes to job, see mutator
		private ArrayList mBusinessObjectEvents = new ArrayList();

		// Collect invalid predecessors of updated projects.  When saved or closed,
		// pop up an alert with all of them.
		private StringBuilder mInvalidPredecessors = new StringBuilder();

		// Used to prevent multiple invocations on change date field for the same cost' business object version.
		private HashSet<string> mChangeDateFieldInvocationKeys = new HashSet<string>();
		private Object mChangeDateFieldInvocationKeysLock = new Object();

		private System.Windows.Forms.Timer mEventTimer = new System.Windows.Forms.Timer();

		public static MsProjectArbitrator Instance
		{
			get
			{
				if( mInstance == null )
				{
					mInstance = new MsProjectArbitrator();
				}

				return mInstance;
			}
		}

		private MsProjectArbitrator()
		{
			DialogManager.Instance.CloseAllDialogs += new DialogManager.CloseAllDialogsEventHandler(HandleCloseAllDialogs);

			JobFactory.GetFactory().JobIsDirty += new JobIsDirtyEventHandler( HandleJobIsDirty );
			JobFactory.GetFactory().JobSavedGUI += new JobEventHandler(HandleJobSavedGUI);
			JobFactory.GetFactory().JobClosingGUI += new JobEventHandler(HandleJobClosingGUI);
			JobFactory.GetFactory().BusinessObjectsUpdated += new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleJobsUpdated);

			mEventTimer.Interval = 100;
			mEventTimer.Tick += new EventHandler(HandleTimerTick);

			MsProjectAppController.Instance.DisposeRequested += new System.EventHandler(HandleDisposeRequested);

			mProjectApp = MsProjectAppController.MsProjectApplication;

			// Initialize default culture to use for project derived data.
			mProjectDurationCulture = TalvoNix.UtilityServices.Configuration.ThreadCultureHelper.OperatingSystemCulture;

			mUIController = MsProjectUIController.Instance;
			mCostItemFactory = CostItemFactory.GetFactory();
			mHandleOutstandingEventsInvoker = new MethodInvoker( HandleOutstandingEvents );

			mCostItemsUpdatedHandler = new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleCostItemsUpdated);
			mCostItemsCreatedHandler = new BusinessObjectFactory.BusinessObjectsCreatedEventHandler(HandleCostItemsCreated);
			mCostItemsDeletedHandler = new BusinessObjectFactory.BusinessObjectsDeletedEventHandler(HandleCostItemsDeleted);
			mCostItemLevelChangedHandler = new CostItemFactory.CostItemLevelChangedEventHandler(HandleCostItemLevelChanged);
			mCostItemsMovedHandler = new CostItemFactory.CostItemsMovedEventHandler(HandleCostItemsMoved);
			mChangeDateFieldInvoker = new ChangeDateFieldHandler( ChangeDateField );

			mFieldsToWrite["UID"] = PjField.pjTaskText9;
			mFieldsToWrite["HiddenSort"] = PjField.pjTaskText10;
			mFieldsToWrite["WbsCode"] = PjField.pjTaskText1;
			mFieldsToWrite["Code"] = PjField.pjTaskText2;
			mFieldsToWrite["Description"] = PjField.pjTaskName;
			mFieldsToWrite["SchedulePlugDays"] = PjField.pjTaskDuration;

			mFieldsToRead[PjField.pjTaskText2] = "Code";
			mFieldsToRead[PjField.pjTaskName] = "Description";
			mFieldsToRead[PjField.pjTaskDuration] = "Days";

			mFieldsToRead[PjField.pjTaskActualStart] = "RefreshDates";
			mFieldsToRead[PjField.pjTaskActualFinish] = "RefreshDates";
			mFieldsToRead[PjField.pjTaskStart] = "RefreshDates";
			mFieldsToRead[PjField.pjTaskFinish] = "RefreshDates";
			mFieldsToRead[PjField.pjTaskConstraintDate] = "RefreshDates";
			mFieldsToRead[PjField.pjTaskConstraintType] = "RefreshDates";

			mDateFields.Add("Days");
			mDateFields.Add("RefreshDates");

			mReadOnlyFields.Add(PjField.pjTaskText9);
			mReadOnlyFields.Add(PjField.pjTaskText10);
			mReadOnlyFields.Add(PjField.pjTaskText1);

			mReadOnlyFields.Add(PjField.pjTaskOutlineLevel);
			mReadOnlyFields.Add(PjField.pjTaskFixedCost);
			mReadOnlyFields.Add(PjField.pjTaskCost);
			mReadOnlyFields.Add(PjField.pjTaskCost1);
			mReadOnlyFields.Add(PjField.pjTaskCost2);
			mReadOnlyFields.Add(PjField.pjTaskCost3);
			mReadOnlyFields.Add(PjField.pjTaskCost4);
			mReadOnlyFields.Add(PjField.pjTaskCost5);
			mReadOnlyFields.Add(PjField.pjTaskCost6);
			mReadOnlyFields.Add(PjField.pjTaskCost7);
			mReadOnlyFields.Add(PjField.pjTaskCost8);
			mReadOnlyFields.Add(PjField.pjTaskCost9);
			mReadOnlyFields.Add(PjField.pjTaskCost10);

			mPjCostFields = new PjField[11];
			mPjCostFields[0] = PjField.pjTaskFixedCost;
			mPjCostFields[1] = PjField.pjTaskCost1;
			mPjCostFields[2] = PjField.pjTaskCost2;
			mPjCostFields[3] = PjField.pjTaskCost3;
			mPjCostFields[4] = PjField.pjTaskCost4;
			mPjCostFields[5] = PjField.pjTaskCost5;
			mPjCostFields[6] = PjField.pjTaskCost6;
			mPjCostFields[7] = PjField.pjTaskCost7;
			mPjCostFields[8] = PjField.pjTaskCost8;
			mPjCostFields[9] = PjField.pjTaskCost9;
			mPjCostFields[10] = PjField.pjTaskCost10;
		}

		private void HandleProjectBeforeTaskChange(Microsoft.Office.Interop.MSProject.Task task, PjField field, object newVal, ref bool cancel)
		{
			if( !mEventsEnabled )
			{
				return;
			}

			//
			// If the .NET TimeTextBox control's field is "Duration", workaround to use "Duration Text".
			// In MS Project, it's not possible to modify "Duration" to a value other than dd:hh:mm, 
			// which is not allowed in the default culture setting.   
			// 
			if( field == (PjField) PjFieldTaskDurationText )
			{
				// Note: setting the underlying business object value causes a task.Duration update which 
				// coerces values of Duration Text into dd:hh:mm format.
				field = PjField.pjTaskDuration;
			}

			if( mReadOnlyFields.Contains(field) )
			{
				cancel = true;
				return;
			}

			if( !mFieldsToRead.ContainsKey(field) )
			{
				return;
			}

			Job job = null;
			Microsoft.Office.Interop.MSProject.Project project = null;

			foreach( Microsoft.Office.Interop.MSProject.Project temp in mJobsByProject.Keys )
			{
				if( temp.Path == ((Microsoft.Office.Interop.MSProject.Project) task.Parent).Path )
				{
					job = ((Job) mJobsByProject[temp]);
					project = temp;
				}
			}

			if( project.ReadOnly )
			{
				return;
			}

			CostItem costItem = GetCostItem(job, task);

			if( costItem == null )
			{
				cancel = true;
				return;
			}

			string fieldName = mFieldsToRead[field].ToString();
			string updatedFieldName = fieldName;

			if( fieldName == "Days" )
			{
				if( costItem.SchedulePlugDays ||
					(costItem.IsScheduleLeaf && !costItem.CanHaveHours) )
				{
					updatedFieldName = "PlugDays";
				}
			}

			// If user can't update this value, cancel the event.
			if( costItem.IsColumnReadOnly( updatedFieldName, InputSource.Project ) )
			{
				cancel = true;
				return;
			}

			object bidValue = newVal;

			if( mDateFields.Contains(fieldName) )
			{
				try
				{
					if( fieldName == "Days" )
					{
						bidValue = GetDurationDays(newVal.ToString());
					}
					else if( fieldName == "RefreshDates" )
					{
						// Ignore all updates to this "field"
						fieldName = null;
						bidValue = null;
					}

					string invocationKey = GetChangeDateFieldInvocationKey(costItem, fieldName, bidValue);

					lock( mChangeDateFieldInvocationKeysLock )
					{
						if( mChangeDateFieldInvocationKeys.Add( invocationKey ) )
						{
							GuiThreadInvoker.BeginInvoke( mChangeDateFieldInvoker, costItem, fieldName, bidValue, invocationKey );
						}
					}
				}
				catch( FormatException )
				{
					cancel = true;
				}
			}
			else if( !cancel )
			{
				// SUP20034011 If this value is the max length allowable by MSP, keep the value in the business object.  
				// The .NET time control and MSP do not handle GUID values properly.
				if( newVal != null &&
					newVal is string &&
					newVal.ToString().Length == MaxProjectTextLength )
				{
					ColumnInfo ci = mCostItemFactory.GetColumnInfo(fieldName);

					if( ci != null && ci.mDotNetType == typeof( String ) )
					{
						string currentValue = costItem.GetColumnString( ci.mColumnIndex );

						if( currentValue != null && currentValue.StartsWith( (string)newVal ) )
						{
							return;
						}
					}
				}

				bool accepted;

				mCostItemFactory.ProcessDataColumnEvent(costItem, fieldName, bidValue, InputSource.Project, out accepted);
			}
		}

		private string GetChangeDateFieldInvocationKey( CostItem costItem, string field, object bidValue )
		{
			try
			{
				return string.Format( "{0}-{1}-{2}", costItem.UID, field, bidValue );
			}
			catch( Exception e )
			{
				LogManager.Log( Level.Warning, e );

				// Will always generate a change dates field update.
				return Guid.NewGuid().ToString();
			}
		}

		private void ChangeDateField( CostItem costItem, string field, object bidValue, string invocationKey )
		{
			try
			{
				string fieldName = field;
				string fieldToUpdate = null;
			
				if( costItem.SchedulePlugDays )
				{
					if( field == "Days" )
					{
						fieldName = "PlugDays";
					}
					else
					{
						fieldToUpdate = "PlugDays";
					}
				}
				else if( !costItem.CanHaveHours )
				{
					ErrorHandler.Instance.ShowError( UIContent.MsProjectErrorNoDuration, null );

					if( field == "Days" )
					{
						fieldName = "PlugDays";
					}
					else
					{
						fieldToUpdate = "PlugDays";
					}

					bool accepted;

					mCostItemFactory.ProcessDataColumnEvent( costItem, 
									"SchedulePlugDays", 
									true,
									InputSource.Project, 
									out accepted );
				}
				else
				{
					bool[] showAgain = null;

					if( costItem.JobAttachedTo.IsSchedulePlugDaysAlways )
					{
						showAgain = new bool[]{ false };
					}
					else
					{
						showAgain = UserPreferences.GetUserResponse( "ScheduleEstimateDays" );
					}
	
					if( showAgain.Length == 0 && costItem.CanHaveHours )
					{
						CostItemDaysConfirmationDialog cidcd = new CostItemDaysConfirmationDialog();
						cidcd.ShowDialog();
						showAgain = new bool[]{ cidcd.UseEstimateDays };
	
						if( cidcd.NeverAskAgain )
						{
							UserPreferences.SaveUserResponse( "ScheduleEstimateDays", showAgain[0] );
						}
					}
	
					if( costItem.CanHaveHours && showAgain[0] )
					{
						if( field != "Days" )
						{
							fieldToUpdate = "Days";
						}
					}
					else
					{
						bool accepted;

						mCostItemFactory.ProcessDataColumnEvent( costItem, 
										"SchedulePlugDays", 
										true, 
										InputSource.Project, 
										out accepted );

						if( field == "Days" )
						{
							fieldName = "PlugDays";
						}
						else
						{
							fieldToUpdate = "PlugDays";
						}
					}
				}

				if( fieldName == "Days" || 
					fieldName == "PlugDays"  )
				{
					bool accepted;

					mCostItemFactory.ProcessDataColumnEvent(
							costItem, 
							fieldName, 
							bidValue, 
							InputSource.Project, 
							out accepted );

					// This will cause the fields to be realigned per MS Project scheduling algorithm. 
					if( fieldToUpdate == null )
					{
						Thread.Sleep(250);
						UpdateCostItemDuration( null, costItem, "PlugDays", true );
					}
				}

				// Update the MS Project to the same value as the updated field.
				Microsoft.Office.Interop.MSProject.Task task = GetTask( costItem );

				if( task != null && fieldToUpdate != null )
				{
					Thread.Sleep(250);

					UpdateCostItemDuration( task, costItem, fieldToUpdate, true );
				}
			}
			catch
			{
				VerifyProjectIsRunning();
			}
			finally
			{
				lock( mChangeDateFieldInvocationKeysLock )
				{
					mChangeDateFieldInvocationKeys.Remove( invocationKey );
				}
			}
		}

		private void HandleProjectBeforeTaskDelete(Microsoft.Office.Interop.MSProject.Task task, ref bool cancel)
		{
			if( !mEventsEnabled )
			{
				return;
			}

			cancel = true;
		} 

		private void HandleProjectBeforeTaskNew(Microsoft.Office.Interop.MSProject.Project project, ref bool cancel)
		{
			if( !mEventsEnabled )
			{
				return;
			}

			ErrorHandler.Instance.ShowError(UIContent.MsProjectErrorManualTaskCreation, null);
			cancel = true;
		}

		private void HandleProjectBeforeSave(Microsoft.Office.Interop.MSProject.Project project, bool saveAsUi, ref bool cancel)
		{
			if( !mEventsEnabled )
			{
				return;
			}

			cancel = true;

			if( !project.ReadOnly )
			{
				MsProjectUIController.Instance.SaveFromProject();
			}
		}

		private void HandleProjectBeforeClose(Microsoft.Office.Interop.MSProject.Project project, ref bool cancel)
		{
			if( !mEventsEnabled )
			{
				return;
			}

			cancel = true;
			
			if( !mIsCloseCurrentProjectInvoked )
			{
				mIsCloseCurrentProjectInvoked = true;
				GuiThreadInvoker.BeginInvoke( new MethodInvoker( CloseCurrentProject ) );
			}
		}

		private void HandleApplicationBeforeClose(Microsoft.Office.Interop.MSProject.EventInfo info)
		{
			if( !mEventsEnabled )
			{
				return;
			}

			info.Cancel = true;

			if( !mIsHandleApplicationCloseInvoked )
			{
				mIsHandleApplicationCloseInvoked = true;
				GuiThreadInvoker.BeginInvoke( new MethodInvoker( HandleApplicationBeforeCloseWork ));
			}			
		}

		private void HandleApplicationBeforeCloseWork()
		{
			HandleCloseAllDialogs(this, new CloseAllDialogsEventArgs());
			mIsHandleApplicationCloseInvoked = false;
		} 

		private void CloseCurrentProject()
		{
			if( !VerifyProjectIsRunning() )
			{
				mIsCloseCurrentProjectInvoked = false;
				return;
			}

			try
			{
				System.Threading.Thread.Sleep(250);
				Microsoft.Office.Interop.MSProject.Project project = GetActiveProject();

				if( project == null )
				{
					Dispose();
					return;
				}

				if( !mJobsByProject.ContainsKey(project) )
				{
					mProjectApp.FileClose( PjSaveType.pjPromptSave, mEmpty );

					project = GetActiveProject();

					if( project != null )
					{
						Job job = ( Job ) mJobsByProject[project];

						if( job != null )
						{
							ActivateProject( job );
						}
					}
				}
				else
				{
					Job currentJob = ( Job ) mJobsByProject[project];

					if( !project.ReadOnly &&
						!project.Saved &&
						!CheckListBoxController.Instance.SaveJob( new Job[] { currentJob }, UIContent.SavingDirtyProjectsMessage, false ) )
					{
						return;
					}

					HandleJobClosingGUI( currentJob );
				}
			}
			finally
			{
				mIsCloseCurrentProjectInvoked = false;
			}
		}

		// Thrown exceptions handled by callers.
		private Microsoft.Office.Interop.MSProject.Project GetActiveProject()
		{
			return mProjectApp.ActiveProject;
		}

		private void HandleProjectWindowActivate(Microsoft.Office.Interop.MSProject.Window activatedWindow)
		{
			if( !mEventsEnabled )
			{
				return;
			}

			DisableProjectEvents();

			bool match = false;
			Microsoft.Office.Interop.MSProject.Project activeProject = GetActiveProject();

			foreach(object project in mJobsByProject.Keys)
			{
				if(((Microsoft.Office.Interop.MSProject.Project) project).Path == activeProject.Path)
				{
					match = true;
					break;
				}
			}

			if( !match )
			{
				mProjectApp.FileClose( PjSaveType.pjDoNotSave, mEmpty );
			}

			EnableProjectEvents();
		}

		private void AddEventToList(object businessObjectEvent)
		{
			if( !VerifyProjectIsRunning() )
			{
				return;
			}

			lock( mBusinessObjectEvents )
			{
				mBusinessObjectEvents.Add(businessObjectEvent);
				Monitor.Pulse(mBusinessObjectEvents);
				GuiThreadInvoker.BeginInvoke( mHandleOutstandingEventsInvoker );
			}
		}

		private void HandleTimerTick( object sender, EventArgs e )
		{
			mEventTimer.Stop();
			HandleOutstandingEvents();
		}

		private void HandleOutstandingEvents()
		{
			// Could a queue event come in to shutdown Project just before this executed?
			if( MsProjectAppController.IsDisposed )
			{
				mEventTimer.Stop();
				return;
			}

			object evt = null;

			while( true )
			{
				// Can't edit MSP until it is visible. 
				if( mIsSynchronizing ||
					!MsProjectAppController.Instance.IsSafeToHideOrAccess )
				{
					mEventTimer.Start();
					return;
				}

				lock( mBusinessObjectEvents )
				{
					if( mBusinessObjectEvents.Count == 0 )
					{
						break;
					}

					evt = mBusinessObjectEvents[0];
					mBusinessObjectEvents.RemoveAt(0);
				}

				if(evt is BusinessObjectsCreatedEventArgs)
				{
					HandleCostItemsCreated((BusinessObjectsCreatedEventArgs) evt);
				}
				else if(evt is BusinessObjectsDeletedEventArgs)
				{
					HandleCostItemsDeleted((BusinessObjectsDeletedEventArgs) evt);
				}
				else if(evt is BusinessObjectsUpdatedEventArgs)
				{
					HandleCostItemsUpdated((BusinessObjectsUpdatedEventArgs) evt);
				}
				else if(evt is object[])
				{
					object[] oArr = (object[]) evt;

					if(oArr[0] is CostItem)
					{
						HandleCostItemLevelChanged((CostItem) oArr[0], (bool) oArr[1]);
					}
					else if(oArr[0] is Job)
					{
						HandleCostItemsMoved((Job) oArr[0], (ArrayList) oArr[1]);
					}
				}
			}
		}

		private void HandleCostItemLevelChanged(CostItem costItem, bool indent)
		{
			if( BusinessObjectFactory.IsBusinessObjectThread )
			{
				if( costItem.IsScheduled )
				{
					AddEventToList(new object[] {costItem, indent});
				}
			}
			else
			{
				if( costItem.IsDeleted )
				{
					return;
				}

				try
				{
					DisableProjectEvents();
					MsProjectAppController.Instance.SetDefaultView();
					Microsoft.Office.Interop.MSProject.Task task = GetTask(costItem);

					if(task != null)
					{
						if(indent)
						{
							IndentTask(task, costItem.JobAttachedTo.ReadableCode);
						}
						else
						{
							OutdentTask(task, costItem.JobAttachedTo.ReadableCode);
						}
					}

					EnableProjectEvents();
				}
				finally
				{
					ShowInvalidPredecessorsAlert(costItem.JobAttachedTo);
				}
			}
		}

		/// <summary>
		/// returned project never offers UI and is always the original project from the
		/// hash table.  if make active project is false, then this is always the currently
		/// active project or the last active project given makeActiveProject is true.
		/// </summary>
		private Microsoft.Office.Interop.MSProject.Project BeginProjectUpdate(Job job, bool makeActiveProject, out Microsoft.Office.Interop.MSProject.Project oldActiveProject, out Hashtable taskMap)
		{
			Microsoft.Office.Interop.MSProject.Project project = ((Microsoft.Office.Interop.MSProject.Project) mProjectsByJob[job]);

			oldActiveProject = null;
			taskMap = ((Hashtable) mTasks[job]);

			if( !VerifyProjectIsRunning() )
			{
				return project;
			}

			try
			{
				DisableProjectEvents();
				mWasDisplayingAlerts = mProjectApp.DisplayAlerts;

				if( mWasDisplayingAlerts )
				{
					mProjectApp.DisplayAlerts = false;
				}

				if( makeActiveProject )
				{
					oldActiveProject = GetActiveProject();

					if( oldActiveProject.Path != project.Path )
					{
						mWasVisible = MsProjectAppController.Instance.Visible;
						project.Activate();
					}

					MsProjectAppController.Instance.SetDefaultView();
				}
			}
			catch
			{
				VerifyProjectIsRunning();
			}

			return project;
		}

		private void EndProjectUpdate(Microsoft.Office.Interop.MSProject.Project project, Microsoft.Office.Interop.MSProject.Project oldActiveProject)
		{
			if( !VerifyProjectIsRunning() )
			{
				return;
			}

			if( oldActiveProject != null )
			{
				if( project.Path != oldActiveProject.Path )
				{
					oldActiveProject.Activate();
				}
			}

			if( mProjectApp.DisplayAlerts != mWasDisplayingAlerts )
			{
				mProjectApp.DisplayAlerts = mWasDisplayingAlerts;
			}

			EnableProjectEvents();
		}

		private ArrayList GetScheduledCostItems(ArrayList costItems)
		{
			ArrayList scheduledCostItems = new ArrayList( costItems );

			for( int i = 0; i < scheduledCostItems.Count; i++ )
			{
				if( !((CostItem) scheduledCostItems[i]).IsScheduled )
				{
					scheduledCostItems.RemoveAt(i--);
				}
			}

			return scheduledCostItems;
		}

		private void HandleCostItemsMoved(Job job, ArrayList costItems)
		{
			if( BusinessObjectFactory.IsBusinessObjectThread )
			{
				ArrayList scheduledCostItems = GetScheduledCostItems(costItems);

				if( scheduledCostItems.Count > 0 )
				{
					AddEventToList(new object[] { job, scheduledCostItems });
				}
			}
			else
			{
				Microsoft.Office.Interop.MSProject.Task activeTask = null;
				string activeField = null;

				try
				{
					GetActiveCell(out activeTask, out activeField);

					Microsoft.Office.Interop.MSProject.Project oldActiveProject;
					Hashtable taskMap;

					Microsoft.Office.Interop.MSProject.Project project = BeginProjectUpdate(job, true, out oldActiveProject, out taskMap);
					mProjectApp.SummaryTasksShow(true);
					mProjectApp.OutlineShowAllTasks();

					Microsoft.Office.Interop.MSProject.Task parentTask = null;

					for(int i = 0; i < costItems.Count; i++)
					{
						CostItem costItem = (CostItem) costItems[i];

						if( costItem.IsDeleted || 
							!taskMap.ContainsKey(costItem.UID) )
						{
							continue;
						}

						if( parentTask == null &&
							taskMap.ContainsKey(costItem.ParentUID) )
						{
							parentTask = ((Microsoft.Office.Interop.MSProject.Task) taskMap[costItem.ParentUID]);
						}

						CostItem previousCostItem = costItem.ScheduledPrevious;
						CostItem nextCostItem = costItem.ScheduledNext;

						if( previousCostItem != null && 
							taskMap.ContainsKey(previousCostItem.UID) )
						{
							SetIfUnequal(((Microsoft.Office.Interop.MSProject.Task) taskMap[previousCostItem.UID]), 
										MsProjectFieldHiddenSort, 
										previousCostItem.HiddenSort);
						}

						SetIfUnequal(((Microsoft.Office.Interop.MSProject.Task) taskMap[costItem.UID]), 
									MsProjectFieldHiddenSort, 
									costItem.HiddenSort);

						if( nextCostItem != null && 
							taskMap.ContainsKey(nextCostItem.UID) )
						{
							SetIfUnequal(((Microsoft.Office.Interop.MSProject.Task) taskMap[nextCostItem.UID]), 
									MsProjectFieldHiddenSort, 
									nextCostItem.HiddenSort);
						}
					}

					RemoveWhiteSpace(project, parentTask == null ? 1 : parentTask.ID, project.Tasks.Count, false);
					MsProjectAppController.Instance.WaitForInputIdle();
					mProjectApp.Sort(MsProjectFieldHiddenSortString, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, true, true);

					for(int i = 0; i < costItems.Count; i++)
					{
						CostItem costItem = (CostItem) costItems[i];

						if( costItem.IsDeleted )
						{
							continue;
						}

						UpdatePosition(costItem, taskMap);
					}

					EndProjectUpdate(project, oldActiveProject);
				}
				catch
				{
					VerifyProjectIsRunning();
				}
				finally
				{
					SetActiveCell(activeTask, activeField);

					ShowInvalidPredecessorsAlert(job);
				}
			}
		}

		private void HandleCostItemsCreated(BusinessObjectsCreatedEventArgs e)
		{
			if( BusinessObjectFactory.IsBusinessObjectThread )
			{
				AddEventToList(e);
				return;
			}

			ArrayList createdScheduledCostItems = new ArrayList();

		    foreach( BusinessObjectCreatedEventArgs args in e.CreatedArgsList )
		    {
				if( ((CostItem) args.CreatedObject).IsScheduled )
				{
					createdScheduledCostItems.Add(args.CreatedObject);
				}
		    }

			if( createdScheduledCostItems.Count > 0 )
			{
				WorkCostItemsCreated(e.Job, createdScheduledCostItems);
			}
		}

		private void WorkCostItemsCreated(Job job, ArrayList newCostItems)
		{
			Microsoft.Office.Interop.MSProject.Task activeTask = null;
			string activeField = null;
			GetActiveCell(out activeTask, out activeField);

			Microsoft.Office.Interop.MSProject.Project oldActiveProject;
			Hashtable taskMap;

			Microsoft.Office.Interop.MSProject.Project project = BeginProjectUpdate(job, true, out oldActiveProject, out taskMap);

			ArrayList costCategories = ((ArrayList) mCostCategories[job]);

			ArrayList allScheduledCostItems = new ArrayList( mCostItemFactory.GetBusinessObjects(job, "IsScheduled", true) );
			allScheduledCostItems.Sort();

			newCostItems.Sort();

			ProgressBarDialog.Instance.Init(newCostItems.Count * 2, 
				UIContent.MsProjectProgressTitleCreatingTasks);

			try
			{
				mProjectApp.SummaryTasksShow(true);
				mProjectApp.OutlineShowAllTasks();
				RemoveWhiteSpace(project, 1, project.Tasks.Count, false);

				Microsoft.Office.Interop.MSProject.Tasks tasks = null;

				mProjectApp.Sort(MsProjectFieldHiddenSortString, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, false, true);
				tasks = project.Tasks;

				foreach( CostItem costItem in newCostItems )
				{
					if( !costItem.IsDeleted )
					{
						AddTask(costItem, allScheduledCostItems, allScheduledCostItems.BinarySearch(costItem), tasks, taskMap);
					}

					ProgressBarDialog.Instance.Step(string.Format(UIContent.MsProjectProgressStepCreating, costItem.ScheduledToString()));
				}

				mProjectApp.Sort(MsProjectFieldHiddenSortString, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, true, true);
				OfficeUtils.Nr(tasks);

				foreach(CostItem costItem in newCostItems)
				{
					if( !costItem.IsDeleted )
					{
						UpdateTaskFields(((Microsoft.Office.Interop.MSProject.Task) taskMap[costItem.UID]), costItem, null, false);
						UpdatePosition(costItem, taskMap);
						UpdateCostItemDuration( ((Microsoft.Office.Interop.MSProject.Task) taskMap[costItem.UID]), costItem, null, true );
					}

					ProgressBarDialog.Instance.Step(string.Format(UIContent.MsProjectProgressStepUpdating, costItem.ScheduledToString()));
				}

				mProjectApp.Sort(MsProjectFieldHiddenSortString, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, true, true);
			}
			catch
			{
				VerifyProjectIsRunning();
			}
			finally
			{
				ProgressBarDialog.Instance.WorkCompleted();
				EndProjectUpdate(project, oldActiveProject);
				SetActiveCell(activeTask, activeField);

				ShowInvalidPredecessorsAlert(job);
			}
		}

		private void HandleCostItemsDeleted(BusinessObjectsDeletedEventArgs e)
		{
			if( BusinessObjectFactory.IsBusinessObjectThread )
			{
				AddEventToList(e);
				return;
			}

			ArrayList deletedScheduledCostItems = new ArrayList();

		    foreach( BusinessObjectDeletedEventArgs args in e.DeletedArgsList )
		    {
				if( ((CostItem) args.DeletedObject).IsScheduled )
				{
					deletedScheduledCostItems.Add(args.DeletedObject);
				}
		    }

			if( deletedScheduledCostItems.Count > 0 )
			{
				WorkCostItemsDeleted(e.Job, deletedScheduledCostItems);
			}
		}

		private void WorkCostItemsDeleted(Job job, ArrayList deletedCostItems)
		{
			try
			{
				// Be sure WorkCostItemsDeleted only deletes tasks once, update during BeginProjectUpdate is undesirable.
				Microsoft.Office.Interop.MSProject.Project oldActiveProject;
				Hashtable taskMap;

				BeginProjectUpdate(job, false, out oldActiveProject, out taskMap);

				//
				// Step 1
				//
				deletedCostItems.Sort();

				// This is used in Step 3.
				ArrayList deletedParentUIDs = new ArrayList();
				ArrayList deletedUIDs = new ArrayList();
				int deletedUIDIndex = -1;

				// Maintain nested information even after node removed from database
				foreach( CostItem costItem in deletedCostItems )
				{
					int parentDeletedUIDIndex = ~(deletedParentUIDs.BinarySearch( costItem.ParentUID ));
					if( parentDeletedUIDIndex > -1 )
					{
						if( costItem.Parent != null && !costItem.Parent.IsDeleted )
						{
							deletedParentUIDs.Insert(parentDeletedUIDIndex, costItem.ParentUID );
						}
					}

					Microsoft.Office.Interop.MSProject.Task task = GetTask(costItem);

					// Tasks whose parent task was deleted are removed with it.
					if( task != null && deletedUIDs.BinarySearch( costItem.ParentUID ) < 0 )
					{
						task.Delete();
					}

					deletedUIDIndex = ~(deletedUIDs.BinarySearch( costItem.UID ));
					deletedUIDs.Insert( deletedUIDIndex, costItem.UID );
					taskMap.Remove(costItem.UID);
				}

				//
				// Step 3
				//
				foreach( Guid id in deletedParentUIDs )
				{
					CostItem parentNode = mCostItemFactory.GetCostItem( job, id );

					if( parentNode != null )
					{
						Microsoft.Office.Interop.MSProject.Task task = GetTask(parentNode);

						if( task != null )
						{
							UpdateCostItemDuration( task, parentNode, "PlugDays", true );
						}
					}
				}

				EndProjectUpdate(null, null);
			}
			catch
			{
				VerifyProjectIsRunning();
			}
		}

		private void HandleCostItemsUpdated(BusinessObjectsUpdatedEventArgs e)
		{
			if( BusinessObjectFactory.IsBusinessObjectThread )
			{
				BusinessObjectWorkRequest request = BusinessObjectRequestProcessor.CurrentWorkRequest;

				if( request != null && 
					CostItemFactory.ProcessScheduleDataWorkMethodName.Equals(request.MethodName) )
				{
					// No need to update the project with our changes.
					return;
				}

				AddEventToList(e);
				return;
			}

			try
			{
				ArrayList updatedCostItems = new ArrayList(e.UpdatedArgsList.Count);
				ArrayList createdCostItems = new ArrayList();
				ArrayList deletedCostItems = new ArrayList();

				Hashtable argMap = new Hashtable();

				bool needUpdate;

				foreach( BusinessObjectUpdatedEventArgs args in e.UpdatedArgsList )
				{
					if( args.UpdatedObject.IsDeleted )
					{
						continue;
					}

					needUpdate = false;

					// Maintain IsScheduled state.
					if( args.IsChanged("IsScheduled") )
					{
						if( ((bool) args.GetOldValue("IsScheduled")) == false &&
							((bool) args.GetNewValue("IsScheduled")) == true && 
							GetTask(args.UpdatedObject) == null )
						{
							createdCostItems.Add(args.UpdatedObject);
						}
						else if( ((bool) args.GetOldValue("IsScheduled")) == true &&
								 ((bool) args.GetNewValue("IsScheduled")) == false &&
								 GetTask(args.UpdatedObject) != null )
						{
							deletedCostItems.Add(args.UpdatedObject);
						}
					}
					else if( args.UpdatedObject.GetColumnBool("IsScheduled") == true )
					{
						// In a single column update, these values requested by CostItemFactory.ProcessData. Not values 
						// entered by user.
						if( args.IsChanged("IsScheduleRolledUp") )
						{
							needUpdate = true;
						}
						else
						{
							if( args.UpdatedObject.GetColumnBool("SchedulePlugDays") == true )
							{
								if( args.IsChanged("PlugDays") )
								{
									needUpdate = true;
								}
							}
							else
							{
								if( args.IsChanged("Days") || args.IsChanged("ManHourFactorComposite") )
								{
									needUpdate = true;
								}
							}

							if( !needUpdate )
							{
								foreach(string columnName in args.ColumnNames)
								{
									if( mFieldsToWrite.ContainsKey(columnName) )
									{
										needUpdate = true;
										break;
									}
								}
							}
						}

						if( needUpdate )
						{
							updatedCostItems.Add(args.UpdatedObject);
							argMap.Add(args.UpdatedObject, args);
						}
					}
				}

				if(createdCostItems.Count > 0)
				{
					WorkCostItemsCreated(e.Job, createdCostItems);
				}

				if(deletedCostItems.Count > 0)
				{
					WorkCostItemsDeleted(e.Job, deletedCostItems);
				}

				if(updatedCostItems.Count > 0)
				{
					Job job = e.Job;

					Microsoft.Office.Interop.MSProject.Project oldActiveProject;
					Hashtable taskMap;

					Microsoft.Office.Interop.MSProject.Project project = BeginProjectUpdate(job, false, out oldActiveProject, out taskMap);

					ArrayList costCategories = ((ArrayList) mCostCategories[job]);

					updatedCostItems.Sort();
				
					Microsoft.Office.Interop.MSProject.Task task = null;

					bool largeOperation = updatedCostItems.Count > 9;

					if( largeOperation )
					{
						ProgressBarDialog.Instance.Init(updatedCostItems.Count, 
							UIContent.MsProjectProgressTitleUpdatingTasks);
					}

					try
					{
						foreach(CostItem costItem in updatedCostItems)
						{
							BusinessObjectUpdatedEventArgs args = ((BusinessObjectUpdatedEventArgs) argMap[costItem]);

							if( costItem.IsDeleted )
							{
								continue;
							}

							if( largeOperation )
							{
								ProgressBarDialog.Instance.Step(string.Format(UIContent.MsProjectProgressStepUpdating, costItem.ScheduledToString()));
							}

							task = (Microsoft.Office.Interop.MSProject.Task) taskMap[costItem.UID];

							bool updatedDuration = false;
							foreach(string columnName in args.ColumnNames)
							{
								if( columnName == "Days" ||
									columnName == "PlugDays" ||
									columnName == "SchedulePlugDays" ||
									columnName == "IsScheduleRolledUp" ||
									columnName == "ManHourFactorComposite" )
								{
									if( !updatedDuration )
									{
										UpdateTaskDuration(task, costItem, true);
										updatedDuration = true;
									}
								}
								else if( mFieldsToWrite.ContainsKey(columnName) )
								{
									ColumnInfo ci = ((CostItemFactory) mCostItemFactory).GetColumnInfo(columnName);
									string newValue = null;

									if( ci.Type == SqlDbType.DateTime )
									{
										newValue = GetDateString((DateTime) args.GetNewValue(columnName));
									}
									else
									{
										object oNewValue = args.GetNewValue(columnName);
										newValue = oNewValue == null ? string.Empty : oNewValue.ToString();
									}

									SetIfUnequal(task, (PjField) mFieldsToWrite[columnName], newValue);
								}
							}
						}
					}
					finally
					{
						if( largeOperation )
						{
							ProgressBarDialog.Instance.WorkCompleted();
						}

						EndProjectUpdate(project, oldActiveProject);
					}
				}
			}
			catch
			{
				VerifyProjectIsRunning();
			}
		}

		private Microsoft.Office.Interop.MSProject.Task GetTask(BusinessObject costItem)
		{
			Microsoft.Office.Interop.MSProject.Task task = null;

			if(mTasks.ContainsKey(costItem.JobAttachedTo))
			{
				Hashtable taskMap = ((Hashtable) mTasks[costItem.JobAttachedTo]);

				if(taskMap.ContainsKey(costItem.UID))
				{
					task = ((Microsoft.Office.Interop.MSProject.Task) taskMap[costItem.UID]);
				}
			}

			return task;
		}

		public bool ActivateProject(Job job)
		{
			if (!VerifyProjectIsRunning())
			{
				return true;
			}

			if (!ValidateColumnCaption("WbsCode") || !ValidateColumnCaption("Code"))
			{
				return false;
			}

			DisableProjectEvents();

			if (!MsProjectAppController.Instance.IsSafeToHideOrAccess)
			{
				TalvoNix.UserInterface.Utility.MessageBoxShow(MsProjectAppController.WhyCantHideOrAccess, TalvoNix.UserInterface.UIContent.Attention);

				if (MsProjectAppController.Instance.Visible)
				{
					MsProjectAppController.Instance.FocusProjectDialog();
				}

				return true;
			}

			if (!mProjectsByJob.ContainsKey(job))
			{
				MsProjectAppController.Instance.Visible = false;
			}
			else if (!MsProjectAppController.Instance.Visible)
			{
				MsProjectAppController.Instance.Visible = true;
			}

			string lockedByUser = BusinessObjectFactory.RequestTaskLock("Schedule" + job.Code);
			bool didNotCreateFile = (lockedByUser != null);
			if (didNotCreateFile)
			{
				ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.MsProjectErrorProjectInUse,
					string.Format(UIContent.MsProjectErrorProjectInUseByUser, lockedByUser, job.Code));
			}

			bool needUpdate = false;
			bool isReadOnly = false;

			if (mProjectsByJob[job] != null)
			{
				needUpdate = true;
				Microsoft.Office.Interop.MSProject.Project existingProject = (Microsoft.Office.Interop.MSProject.Project)mProjectsByJob[job];
				isReadOnly = existingProject.ReadOnly;

				if (!isReadOnly)
				{
					mCostItemFactory.RemoveBusinessObjectsUpdatedEventHandler(job, mCostItemsUpdatedHandler);
					mCostItemFactory.RemoveBusinessObjectsCreatedEventHandler(job, mCostItemsCreatedHandler);
					mCostItemFactory.RemoveBusinessObjectsDeletedEventHandler(job, mCostItemsDeletedHandler);
					mCostItemFactory.RemoveCostItemLevelChangedEventHandler(job, mCostItemLevelChangedHandler);
					mCostItemFactory.RemoveCostItemsMovedEventHandler(job, mCostItemsMovedHandler);

					if (didNotCreateFile)
					{
						((Hashtable) mTasks[job]).Clear();
					}
				}

				mJobsByProject.Remove(existingProject);
			}

			bool fileReadOnly = false;
			Microsoft.Office.Interop.MSProject.Project project = MsProjectAppController.Instance.ActivateProject(job, didNotCreateFile, out fileReadOnly);

			if (!mProjectsByJob.ContainsKey(job))
			{
				ArrayList allCosts = new ArrayList(CostCategoryManager.GetCostCategory(0).Children);
				allCosts.Insert(0, CostCategoryManager.GetCostCategory(0));
				mCostCategories[job] = allCosts;
				NameFields(project, job);
			}

			bool readOnly = GetProjectReadOnly(project);

			if (!readOnly)
			{
				mCostItemFactory.AddBusinessObjectsUpdatedEventHandler(job, mCostItemsUpdatedHandler);
				mCostItemFactory.AddBusinessObjectsCreatedEventHandler(job, mCostItemsCreatedHandler);
				mCostItemFactory.AddBusinessObjectsDeletedEventHandler(job, mCostItemsDeletedHandler);
				mCostItemFactory.AddCostItemLevelChangedEventHandler(job, mCostItemLevelChangedHandler);
				mCostItemFactory.AddCostItemsMovedEventHandler(job, mCostItemsMovedHandler);
			}

			mProjectsByJob[job] = project;
			mJobsByProject[project] = job;

			if (!needUpdate || isReadOnly)
			{
				mTasks[job] = new Hashtable();

				if (!readOnly)
				{
					SynchronizeProject(job);
				}
			}

			if (mInstance != null)
			{
				MsProjectAppController.Instance.Visible = true;
				EnableProjectEvents();
			}

			return true;
		}

		private bool GetProjectReadOnly(Microsoft.Office.Interop.MSProject.Project project)
		{
			return (project == null || project.ReadOnly);
		}

		private bool ValidateColumnCaption(string fieldName)
		{
			string caption = TalvoNix.UserInterface.Utility.RemoveLineFeedCarriageReturn(mCostItemFactory.GetColumnInfo(fieldName).mCaption);

			try
			{
				PjFieldType[] types = new PjFieldType[]{ PjFieldType.pjResource, PjFieldType.pjTask };
				foreach(PjFieldType type in types)
				{
					if( Enum.IsDefined(typeof(Microsoft.Office.Interop.MSProject.PjField), 
						mProjectApp.FieldNameToFieldConstant(caption, type)) )
					{
						LogManager.Log( Level.Debug, 
							  "MS Project field name conflict. Column: '{0}'      Caption: '{1}'.",
							  fieldName,
							  caption );

						ErrorHandler.Instance.ShowError(UIContent.MsProjectErrorCaptionInUse,
							string.Format(UIContent.MsProjectErrorCaptionDetail, caption));
						return false;
					}
				}
			}
			catch
			{
			}

			return true;
		}

		private void NameFields(Microsoft.Office.Interop.MSProject.Project project, Job job)
		{
			MsProjectAppController.Instance.WaitForInputIdle();
			mProjectApp.CustomFieldRename(PjCustomField.pjCustomTaskText1, 
				string.Format("01 - {0}", TalvoNix.UserInterface.Utility.RemoveLineFeedCarriageReturn(mCostItemFactory.GetColumnInfo("WbsCode").mCaption)), mEmpty);
			mProjectApp.CustomFieldRename(PjCustomField.pjCustomTaskText2, 
				string.Format("02 - {0}", TalvoNix.UserInterface.Utility.RemoveLineFeedCarriageReturn(mCostItemFactory.GetColumnInfo("Code").mCaption)), mEmpty);

			while( true )
			{
				try
				{
					mProjectApp.CustomFieldRename(PjCustomField.pjCustomTaskText9, 
						string.Format("03 - {0}", "TalvoNix BID Identifier (do not edit)"), mEmpty);

					break;
				}
				catch( Exception e )
				{
					if( e.Message.IndexOf("already in use") > -1 )
					{
						mProjectApp.CustomFieldRename(PjCustomField.pjCustomTaskText29, "Text29", mEmpty);
					}
					else
					{
						break;
					}
				}
			}

			while( true )
			{
				try
				{
					mProjectApp.CustomFieldRename(PjCustomField.pjCustomTaskText10, 
						string.Format("04 - {0}", "Hidden Sort (do not edit)"), mEmpty);

					break;
				}
				catch( Exception e )
				{
					if( e.Message.IndexOf("already in use") > -1 )
					{
						mProjectApp.CustomFieldRename(PjCustomField.pjCustomTaskText30, "Text30", mEmpty);
					}
					else
					{
						break;
					}
				}
			}

			ArrayList costs = ((ArrayList) mCostCategories[job]);

			for(int i = 1; i < costs.Count; i++)
			{
				mProjectApp.CustomFieldRename((PjCustomField) mPjCostFields[i],
					string.Format("{0} - {1}", (4 + i).ToString("00"), ((CostCategory) costs[i]).Caption), mEmpty);
			}
		}

		private CostItem GetCostItem(Job job, Microsoft.Office.Interop.MSProject.Task task)
		{
			if( task == null )
			{
				return null;
			}

			CostItem costItem = null;
			string value = GetTaskField(task, MsProjectFieldUid);

			if( value != null && 
				value.Length > 0 )
			{
				try
				{
					Guid uid = new Guid(value);
					costItem = mCostItemFactory.GetCostItem(job, uid);
				}
				catch
				{
				}
			}

			return costItem;
		}

		private void SetProjectCurrency(Job job)
		{
			Microsoft.Office.Interop.MSProject.Project project = (Microsoft.Office.Interop.MSProject.Project) mProjectsByJob[job];

			// This method is called by mutators.  It must verify the IPC objects are still functional.
			SetProjectCurrency(project, job);
		}

		private void SetProjectCurrency(Microsoft.Office.Interop.MSProject.Project project, Job job)
		{
			if( mInstance != null &&
				project != null &&
				job != null )
			{
				Currency scheduleCurrency = CurrencyFactory.GetFactory().GetCurrency(job, job.ScheduleCurrencyUID);

				if( scheduleCurrency != null )
				{
					try
					{
						string currencySymbol = TalvoNix.DataAccess.CurrencyUtils.GetCurrencySymbol(scheduleCurrency.Code);
						project.CurrencySymbol = currencySymbol;
						project.CurrencySymbolPosition = TalvoNix.DataAccess.CurrencyUtils.IsPositiveValuePatternSymbolBefore(scheduleCurrency.PositiveValuePattern) ? PjPlacement.pjBefore : PjPlacement.pjAfter;
					}
					catch(Exception e)
					{
						LogManager.Log(e);
					}
				}
			}
		}

		private void SetProjectStart(Job job)
		{
			Microsoft.Office.Interop.MSProject.Project project = (Microsoft.Office.Interop.MSProject.Project) mProjectsByJob[job];

			// This method is called by mutators.  It must verify the IPC objects are still functional.
			SetProjectStart(project, job);
		}

		private void SetProjectStart(Microsoft.Office.Interop.MSProject.Project project, Job job)
		{
			if( mInstance != null &&
				project != null &&
				job != null )
			{
				try
				{
					DateTime startDate = job.ForecastStart;

					if( DataAccessManager.EmptyDateTime.Equals(startDate) )
					{
						startDate = DateTime.Today;
					}

					project.ProjectStart = startDate;
				}
				catch(Exception e)
				{
					LogManager.Log(e);
				}
			}
		}

		private void SynchronizeProject(Job job)
		{
			ProgressBarDialog.Instance.Init(4, 
				string.Format(UIContent.MsProjectProgressTitleSynchronizing, job.Code));

			try
			{
				mIsSynchronizing = true;

				mWasDisplayingAlerts = mProjectApp.DisplayAlerts;
				MsProjectAppController.Instance.WaitForInputIdle();
				mProjectApp.DisplayAlerts = false;

				mProjectApp.SummaryTasksShow(true);
				mProjectApp.OutlineShowAllTasks();

				Microsoft.Office.Interop.MSProject.Project project = (Microsoft.Office.Interop.MSProject.Project) mProjectsByJob[job];
				SetProjectStart(project, job);
				SetProjectCurrency(project, job);

				// Process task related data.
				ArrayList allScheduledCostItems = new ArrayList(mCostItemFactory.GetBusinessObjects(job, "IsScheduled", true));
				ArrayList costCategories = ((ArrayList) mCostCategories[job]);

				allScheduledCostItems.Sort();

				Hashtable taskMap = ((Hashtable) mTasks[job]);

				// Select first task.
				mProjectApp.SelectBeginning(false);

				Microsoft.Office.Interop.MSProject.Tasks tasks = null;

				// Clear out table of contents data (but leave project summary task for misc data)
				ProgressBarDialog.Instance.Step(UIContent.MsProjectProgressStepRemoveWhitespace);
				RemoveWhiteSpace(project, 1, project.Tasks.Count, true);
				mProjectApp.Sort(MsProjectFieldHiddenSortString, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, false, true);
				tasks = project.Tasks;

				// Project summary task is always uid zero.
				CostItem rootItem = CostItemFactory.GetFactory().GetRootCostItem(job);
				taskMap.Add(rootItem.UID, project.ProjectSummaryTask);

				// Delete all tasks that cannot be found on the project cost items.
				ProgressBarDialog.Instance.Step(UIContent.MsProjectProgressStepMatchingTasks);
				ProgressBarDialog.Instance.Init(tasks.Count, UIContent.MsProjectProgressStepMatchingTasks);

				int insertedScheduledCostItemCount = 1;

				try
				{
					for(int i = 1; i <= tasks.Count; i++)
					{
						Microsoft.Office.Interop.MSProject.Task task = tasks[i];

						if( task == null )
						{
							continue;
						}

						CostItem costItem = GetCostItem(job, task);

						if( costItem != null && 
							costItem.IsScheduled &&
							!taskMap.ContainsKey(costItem.UID) )
						{
							taskMap[costItem.UID] = task;
							insertedScheduledCostItemCount++;

							ProgressBarDialog.Instance.Step(string.Format(UIContent.MsProjectProgressStepMatchedTask, costItem.ScheduledToString()));
						}
						else
						{
							ProgressBarDialog.Instance.Step(string.Format(UIContent.MsProjectProgressStepDeletedTask, task.Text1));

							task.Delete();
							i--;
						}
					}
				}
				finally
				{
					ProgressBarDialog.Instance.WorkCompleted();
				}

				// Add tasks necessary to match estimate.
				ProgressBarDialog.Instance.Step(UIContent.MsProjectProgressStepAddingTasks);
				ProgressBarDialog.Instance.Init(allScheduledCostItems.Count - insertedScheduledCostItemCount, 
					UIContent.MsProjectProgressStepAddingTasks);

				try
				{
					for(int i = 0; i < allScheduledCostItems.Count; i++)
					{
						CostItem costItem = (CostItem) allScheduledCostItems[i];

						if( !costItem.IsScheduled )
						{
							continue;
						}

						if( taskMap[costItem.UID] == null )
						{
							AddTask(costItem, allScheduledCostItems, i, tasks, taskMap);
							ProgressBarDialog.Instance.Step(string.Format(UIContent.MsProjectProgressStepAddedTask, costItem.ScheduledToString()));
						}
						else
						{
							SetIfUnequal((Microsoft.Office.Interop.MSProject.Task) taskMap[costItem.UID], MsProjectFieldHiddenSort, costItem.HiddenSort);
						}
					}
				}
				finally
				{
					ProgressBarDialog.Instance.WorkCompleted();
				}

				mProjectApp.Sort(MsProjectFieldHiddenSortString, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, true, true);
				OfficeUtils.Nr(tasks);

				// Update all task attributes
				ProgressBarDialog.Instance.Step(UIContent.MsProjectProgressStepUpdatingTasks);
				ProgressBarDialog.Instance.Init(allScheduledCostItems.Count, UIContent.MsProjectProgressStepUpdatingTasks);

				try
				{
					foreach(CostItem costItem in allScheduledCostItems)
					{
						if( costItem.IsScheduled )
						{
							ProgressBarDialog.Instance.Step(string.Format(UIContent.MsProjectProgressStepUpdatingTask, costItem.ScheduledToString()));
							UpdateTaskFields((Microsoft.Office.Interop.MSProject.Task) taskMap[costItem.UID], costItem, null, false);
							UpdatePosition(costItem, taskMap);
						}
					}
				}
				finally
				{
					ProgressBarDialog.Instance.WorkCompleted();
				}

				mProjectApp.Sort(MsProjectFieldHiddenSortString, mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, true, true);
				OfficeUtils.Nr(tasks);
				mProjectApp.Sort("OutlineNumber", mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, false, true);
				mProjectApp.SelectBeginning(false);

				try
				{
					mProjectApp.GotoTaskDates();
				}
				catch
				{
				}
			}
			catch( Exception e )
			{
				LogManager.Log(e);
				Dispose();
			}
			finally
			{
				mIsSynchronizing = false;

				try
				{
					mProjectApp.DisplayAlerts = mWasDisplayingAlerts;
				}
				catch
				{}

				ProgressBarDialog.Instance.WorkCompleted();
				ShowInvalidPredecessorsAlert(job);
			}
		}

		private void RemoveWhiteSpace(Microsoft.Office.Interop.MSProject.Project project, int start, int end, bool progressBar)
		{
			Microsoft.Office.Interop.MSProject.Tasks tasks = null;

			mProjectApp.Sort("ID", mEmpty, mEmpty, mEmpty, mEmpty, mEmpty, false, true);
			tasks = project.Tasks;

			if( progressBar )
			{
				ProgressBarDialog.Instance.Init(tasks.Count, UIContent.MsProjectProgressStepRemoveWhitespace);
			}

			try
			{
				int count = tasks.Count;

				for(int i = start; i < end && i < count; i++)
				{
					if( tasks[i] == null )
					{
						mProjectApp.SelectRow(i, false, Type.Missing, false, false);
						mProjectApp.EditDelete();

						i--;
						end--;
						count--;
					}

					if( progressBar )
					{
						ProgressBarDialog.Instance.Step(null);
					}
				}
			}
			catch
			{
				VerifyProjectIsRunning();
			}
			finally
			{
				if( progressBar )
				{
					ProgressBarDialog.Instance.WorkCompleted();
				}
			}
		}

		private Microsoft.Office.Interop.MSProject.Task AddTask(CostItem costItem, ArrayList costItems, int indexOfCostItem, Microsoft.Office.Interop.MSProject.Tasks tasks, Hashtable taskMap)
		{
			int insertIndex = tasks.Count;

			if(insertIndex != costItems.Count - 1)
			{
				CostItem previousCostItem = (CostItem) costItems[indexOfCostItem - 1];
				insertIndex = ((Microsoft.Office.Interop.MSProject.Task) taskMap[previousCostItem.UID]).ID + 1;
			}

			Microsoft.Office.Interop.MSProject.Task task = tasks.Add(Type.Missing, insertIndex);

			SetIfUnequal(task, PjField.pjTaskText9, costItem.UID.ToString());
			SetIfUnequal(task, PjField.pjTaskText10, costItem.HiddenSort);

			taskMap.Add(costItem.UID, task);
			return task;
		}

		private void UpdatePosition(CostItem costItem, Hashtable taskMap)
		{
			Microsoft.Office.Interop.MSProject.Task task = ((Microsoft.Office.Interop.MSProject.Task) taskMap[costItem.UID]);
			Microsoft.Office.Interop.MSProject.Task costItemParent = costItem.Parent == null ?
				null : (Microsoft.Office.Interop.MSProject.Task) taskMap[costItem.ParentUID];

			try
			{
				if(costItemParent == null || task.OutlineParent.ID == costItemParent.ID)
				{
					return;
				}
			}
			catch (Exception e)
			{
				LogManager.Log( e );
			}

			// MS Project positioning code.
			try
			{
				CostItem currentParentCostItem = GetCostItem(costItem.JobAttachedTo, task.OutlineParent);
				CostItem nextCostItem = costItem.ScheduledNext;

				int currentIndex = task.ID;
				int refID = 0;
				bool needRecalculateParent = false;
				bool childNotFound = false;

				if(costItemParent.OutlineChildren.Count < costItem.ScheduledIndex + 1)
				{
					mProjectApp.SelectRow(costItemParent.ID, false, Type.Missing, false, false);
					costItemParent.OutlineHideSubTasks();

					mProjectApp.SelectRow(1, true, Type.Missing, false, false);

					Microsoft.Office.Interop.MSProject.Task activeTask = GetActiveTask();

					if( activeTask != null )
					{
						refID = activeTask.ID;
					}
					else
					{
						refID = -1;
					}

					costItemParent.OutlineShowSubTasks();
					needRecalculateParent = true;
					childNotFound = true;
				}
				else
				{
					refID = costItemParent.OutlineChildren[costItem.ScheduledIndex + 1].ID;
				}

				if(refID != currentIndex)
				{
					mProjectApp.SelectRow(currentIndex, false, Type.Missing, false, false);
					task.OutlineHideSubTasks();
					mProjectApp.EditCut();

					if(childNotFound)
					{
						costItemParent.OutlineHideSubTasks();
						mProjectApp.SelectRow(costItemParent.ID, false, Type.Missing, false, false);
						costItemParent.OutlineHideSubTasks();
						mProjectApp.SelectRow(1, true, Type.Missing, false, false);
					}
					else
					{
						if(currentIndex < refID)
						{
							refID = costItemParent.OutlineChildren[costItem.ScheduledIndex + 1].ID;
						}

						mProjectApp.SelectRow(refID, false, Type.Missing, false, false);
					}

					string currentUID = string.Empty;
					{
						Microsoft.Office.Interop.MSProject.Task activeTask = GetActiveTask();
						
						if( activeTask != null )
						{
							currentUID = activeTask.GetField(MsProjectFieldUid);
						}
					}

					mProjectApp.EditPaste();

					// Needed because task may not be redefined during paste.
					task = GetActiveTask();

					costItemParent.OutlineShowSubTasks();

					if(task != null && currentUID == task.GetField(MsProjectFieldUid))
					{
						taskMap.Remove(costItem.UID);
						LogManager.Log( Level.Debug, 
							"MSProjectArbitrator.UpdatePosition failed to paste task '{0}'",
							costItem.WbsCode );
						return;
					}
					else
					{
						task.OutlineShowSubTasks();
					}
				}

				if(needRecalculateParent)
				{
					if(task == null)
					{
						// Easiest just to pick last child.  Use moving code below to auto-position.
						task = costItemParent.OutlineChildren[costItemParent.OutlineChildren.Count];
					}

					while(task.OutlineParent.GetField(MsProjectFieldHiddenSort) != 
						costItemParent.GetField(MsProjectFieldHiddenSort))
					{
						if( !IndentTask(task, costItem.JobAttachedTo.ReadableCode) )
						{
							break;
						}

						UpdateTaskMap(taskMap, costItem, task);

						foreach(Microsoft.Office.Interop.MSProject.Task child in task.OutlineChildren)
						{
							if( GetCostItem(costItem.JobAttachedTo, child).Parent != costItem )
							{
								OutdentTask(child, costItem.JobAttachedTo.ReadableCode);
							}
						}
					}
				}
				else
				{
					while(task.OutlineParent.GetField(MsProjectFieldHiddenSort) != 
						costItemParent.GetField(MsProjectFieldHiddenSort))
					{
						if( !OutdentTask(task, costItem.JobAttachedTo.ReadableCode) )
						{
							break;
						}
					}
				}
			}
			catch(Exception e)
			{
				LogManager.Log(e);
			}
			finally
			{
				if(costItemParent != null)
				{
					UpdateTaskMap(taskMap, (CostItem) costItem.Parent, costItemParent);
				}
			}
		}

		private Microsoft.Office.Interop.MSProject.Task GetActiveTask()
		{
			Microsoft.Office.Interop.MSProject.Task activeTask = null;

			try
			{
				activeTask = mProjectApp.ActiveCell.Task;
			}
			catch
			{
			}

			return activeTask;
		}

		private void GetActiveCell(out Microsoft.Office.Interop.MSProject.Task activeTask, out string activeField)
		{
			Microsoft.Office.Interop.MSProject.Cell cell = mIsSynchronizing ? null : mProjectApp.ActiveCell;

			activeTask = null;
			activeField = null;

			try
			{
				if( cell != null )
				{
					activeTask = cell.Task;
					PjField field = cell.FieldID;
					activeField = Enum.GetName(typeof(PjField), field).Substring("pjTask".Length);
				}
			}
			catch
			{
			}
		}

		private void SetActiveCell(Microsoft.Office.Interop.MSProject.Task activeTask, string activeField)
		{
			try
			{
				if( activeTask != null )
				{
					mProjectApp.SelectTaskField(activeTask.ID, activeField, false, 0, 0, false, false);
				}
			}
			catch
			{
			}
		}

		private bool OutdentTask(Microsoft.Office.Interop.MSProject.Task task, string jobCode)
		{
			try
			{
				RemoveInvalidPredecessors(task, jobCode);
				task.OutlineOutdent();
			}
			catch
			{
				try
				{
					RemoveInvalidPredecessors(task, jobCode);
					task.OutlineOutdent();
				}
				catch(Exception e)
				{
					LogManager.Log(Level.Warning, e);
					return false;
				} 
			}

			return true;
		}

		private bool IndentTask(Microsoft.Office.Interop.MSProject.Task task, string jobCode)
		{
			try
			{
				int previousTask = task.ID - 1;

				if(previousTask < 0)
				{
					return false;
				}

				Microsoft.Office.Interop.MSProject.Task lastTask = mProjectApp.ActiveProject.Tasks[previousTask];

				while(lastTask.OutlineParent.ID != task.OutlineParent.ID)
				{
					lastTask = lastTask.OutlineParent;
				}

				RemoveInvalidPredecessors(lastTask, jobCode);

				task.OutlineIndent();
			}
			catch
			{
				try
				{
					RemoveInvalidPredecessors(task.OutlineParent, jobCode);
					task.OutlineIndent();
				}
				catch(Exception e)
				{
					LogManager.Log(Level.Warning, e);
					return false;
				}
			}

			return true;
		}

		private void RemoveInvalidPredecessors(Microsoft.Office.Interop.MSProject.Task task, string jobCode)
		{
			// MS Project does not allow dependencies between the children of tasks
			// sequenced in finish-start.  For example given task a (fs), children b & c (ss), indenting task c
			// results in an error popup and the tasks are outdented.  Note that MS Project
			// opens a modal error popup with .ShowMessages set to false!  This forces us to
			// clear the predecessors of the task after outlining to nested structure.  Unfortunately
			// this also prevents UID #0 from being used for SF and FF linkages.
			string predecessors = task.Predecessors;

			if(!string.IsNullOrEmpty(predecessors) && 
				(predecessors.IndexOf("SF") > -1 || predecessors.IndexOf("FF") > -1))
			{
				string uid = (string) (task.ID.ToString());
				string text = (string) task.GetField(MsProjectFieldDescription);
				string wbsCode = (string) task.GetField(MsProjectFieldWbsCode);
				LogManager.Log( Level.Debug,
					"Removing invalid predecessor {0} from task {1} ({2}) in job {3}.",
					new object[] { predecessors, uid, wbsCode, jobCode } );
				mInvalidPredecessors.AppendFormat( UIContent.MsProjectMessagePredecessorsRemovedDetail,
					new object[] { predecessors, uid, wbsCode, text } );
				mInvalidPredecessors.Append("\n");
				task.Predecessors = null;
			}
		}

		private void ShowInvalidPredecessorsAlert( Job job )
		{
			if( mInvalidPredecessors.Length > 0 )
			{
				string message = string.Format( "{0} {1}:\n{2}", 
					UIContent.JobSingular, job.ReadableCode, mInvalidPredecessors.ToString() );
				mInvalidPredecessors.Remove(0, mInvalidPredecessors.Length);
				ErrorHandler.Instance.ShowError(UIContent.Attention, 
					UIContent.MsProjectMessagePredecessorsRemoved, message );
			}
		}

		private void UpdateTaskMap(Hashtable taskMap, CostItem rootItem, Microsoft.Office.Interop.MSProject.Task newRootTask)
		{
			taskMap[rootItem.UID] = newRootTask;

			foreach(Microsoft.Office.Interop.MSProject.Task task in newRootTask.OutlineChildren)
			{
				CostItem costItem = GetCostItem(rootItem.JobAttachedTo, task);

				taskMap[costItem.UID] = task;

				if( task.OutlineChildren.Count > 0 )
				{
					UpdateTaskMap(taskMap, costItem, task);
				}
			}
		}

		private bool SetIfUnequal(Microsoft.Office.Interop.MSProject.Task task, PjField field, string newValue)
		{
			return SetIfUnequal(task, field, newValue, true);
		}

		private bool SetIfUnequal(Microsoft.Office.Interop.MSProject.Task task, PjField field, string newValue, bool retry)
		{
			bool errorLogged = false;
			bool retried = false;
			int exitStatus = -1;

			newValue = TalvoNix.UserInterface.Utility.RemoveLineFeedCarriageReturn(newValue);

			if( newValue != null && newValue.IndexOf('\t') > -1)
			{
				newValue = newValue.Replace('\t', ' ');
			}

			// Catch for universally unresolvable problem.
			if(newValue != null && newValue.Length > MaxProjectTextLength)
			{
				newValue = newValue.Substring(0, MaxProjectTextLength);
			}

			while(exitStatus == -1)
			{
				try
				{
					bool change = false;

					try
					{
						change = (task.GetField(field) != newValue);
					}
					catch
					{
						change = true;
					}

					if(change)
					{
						task.SetField(field, newValue);
						exitStatus = 1;
					}
					else
					{
						exitStatus = 0;
					}
				}
				catch(Exception e)
				{
					// .NET MSP integration defines duration as integer, except on Text Field
					try
					{
						if(field == MsProjectFieldDays &&
							mProjectApp.SetTaskField( "Duration", newValue, false, false, task.ID, task.Project ))
						{
							exitStatus = 1;
							break;
						}
					}
					catch
					{
					}

					if(!errorLogged)
					{
						errorLogged = true;

						try
						{
							LogManager.Log( Level.Debug,
								String.Format("ERROR setting {0}\t{1} -> {2}", new Object[] { task.Text1, field.ToString(), newValue } ) );
						}
						catch
						{
							LogManager.Log( Level.Debug,
								string.Format("ERROR setting [could not retrieve task identifier]\t{0} -> {1}", field, newValue ) );
						}
					}

					// known MS Project bug: attempting to write 'NPL' value to MS Project will fail
					bool invalid = e.Message.IndexOf("Invalid") > -1;

					if(retry && !invalid)
					{
						if(!VerifyProjectIsRunning())
						{
							return false;
						}

						if( !retried )
						{
							LogManager.Log( Level.Debug, " (retrying)");
							retried = true;
						}
						else
						{
							LogManager.Log( Level.Debug, " (skipping)");
							exitStatus = 0;
						}
					}
					else
					{
						LogManager.Log( Level.Debug, " (skipping)");
						exitStatus = 0;
					}
				}
			}

			return (exitStatus == 1);
		}

		private void UpdateTaskFields(Microsoft.Office.Interop.MSProject.Task task, CostItem costItem, ArrayList costCategories, bool updateCosts)
		{
			SetIfUnequal(task, MsProjectFieldUid, costItem.UID.ToString());
			SetIfUnequal(task, MsProjectFieldHiddenSort, costItem.HiddenSort);
			SetIfUnequal(task, MsProjectFieldWbsCode, costItem.WbsCode);
			SetIfUnequal(task, MsProjectFieldCode, costItem.Code);
			SetIfUnequal(task, MsProjectFieldDescription, costItem.Description);

			bool isLeaf = false;

			if( costItem.Parent != null )
			{
				isLeaf = true;
			}

			UpdateTaskDuration(task, costItem, isLeaf);
		}

		private string GetTaskField(Microsoft.Office.Interop.MSProject.Task task, PjField field)
		{
			string value = null;

			if(task != null)
			{
				value = (string) task.GetField(field);
			}

			return value;
		}

		private string GetDateString(DateTime date)
		{
			DateTime emptyDate = DataAccessManager.EmptyDateTime;

			if(emptyDate.Equals(date))
			{
				return "";
			}

			return date.ToString("ddd M/d/yy");
		}

		public void MoveCosts()
		{
			if( !MsProjectAppController.Instance.IsSafeToHideOrAccess )
			{
				TalvoNix.UserInterface.Utility.MessageBoxShow(MsProjectAppController.WhyCantHideOrAccess, TalvoNix.UserInterface.UIContent.Attention);
				return;
			}

			if( mProjectApp.ActiveProject.ReadOnly )
			{
				ErrorHandler.Instance.ShowError(UIContent.MsProjectErrorCouldNotUpdateProjectReadOnly, null);
				return;
			}

			if( mJobsByProject.ContainsKey( mProjectApp.ActiveProject ) )
			{
				HandleOutstandingEvents();
				DisableProjectEvents();

				ProgressBarDialog.Instance.Init( mProjectApp.ActiveProject.NumberOfTasks + 1, 
					string.Format(UIContent.MsProjectProgressTitleUpdateCosts, TalvoNix.CommonStrings.Tokens.Components.ProductNameEstimate ) );

				try
				{
					Job job = (Job) mJobsByProject[ mProjectApp.ActiveProject ];
					ArrayList costCategories = ((ArrayList) mCostCategories[job]);
					Microsoft.Office.Interop.MSProject.Tasks tasks = mProjectApp.ActiveProject.Tasks;
					string progressFormatString = UIContent.MsProjectProgressStepUpdateCosts;

					SetProjectCurrency(mProjectApp.ActiveProject, job);
					Currency scheduleCurrency = CurrencyFactory.GetFactory().GetCurrency(job, job.ScheduleCurrencyUID);

					Microsoft.Office.Interop.MSProject.Task task = null;

					for(int row = 1; row <= tasks.Count; row++)
					{
						try
						{
							task = tasks[row];

							if( task == null )
							{
								continue;
							}

							CostItem costItem = GetCostItem(job, task);

							if( costItem != null )
							{
								ProgressBarDialog.Instance.Step(string.Format(progressFormatString, costItem.WbsCode));
								UpdateTaskCosts(task, costItem, scheduleCurrency, costCategories);
							}
						}
						catch
						{
							LogManager.Log( Level.Debug, string.Format("Error updating Task {0} with {1}", row, TalvoNix.CommonStrings.Tokens.Components.ProductNameEstimate) );
						}
					}
				}
				catch( Exception e )
				{
					ErrorHandler.Instance.ShowError(UIContent.MsProjectErrorUnexpectedUpdateProject, e.ToString());
				}
				finally
				{
					ProgressBarDialog.Instance.WorkCompleted();
					EnableProjectEvents();
				}
			}
		}

		private void UpdateTaskCosts(Microsoft.Office.Interop.MSProject.Task task, CostItem costItem, Currency scheduleCurrency, ArrayList costCategories)
		{
			string zero = (0.0).ToString("F");

			int i = 0;

			if( task.OutlineChildren.Count > 0 )
			{
				SetIfUnequal(task, mPjCostFields[i++], zero, false);
			}

			while( i < costCategories.Count )
			{
				if( costItem.WbsCode == "0" )
				{
					SetIfUnequal(task, mPjCostFields[i], zero, false);
				}
				else
				{
					SetIfUnequal(task, mPjCostFields[i], 
						CurrencyValue.GetDisplayValue(costItem.GetTotalCost((CostCategory) costCategories[i]), scheduleCurrency).ToString("F"));
				}

				i++;
			}
		}

		// This method - to set the Project Text 1 field and to update other system level fields - should never be called
		// unless duration is actually changed.  This is because the time control core business object GUI behavior
		// will bug if it is set without hours/days/force minimum.
		private bool UpdateTaskDuration(Microsoft.Office.Interop.MSProject.Task task, CostItem costItem, bool updateParentCostItemDates)
		{
			bool updatedTaskDuration = false;

			if( costItem.IsScheduleLeaf )
			{
				// Zero out children 
				OutdentChildren( task );
				Microsoft.Office.Interop.MSProject.Project project = ((Microsoft.Office.Interop.MSProject.Project) mProjectsByJob[costItem.JobAttachedTo]);
				double durationInDays = costItem.SchedulePlugDays ? costItem.PlugDays : (costItem.Days * costItem.ManHourFactorComposite );

				// Cannot get minutes from linked business object or even use CreateTimes.CalculateMinutes() because MS Project
				// uses a default 8 hours or days or minutes or whatever is set in the ActiveProject's HoursPerDay 
				// property, which can be variable regardless of the default set in Tools | Options.
				if( durationInDays < 0 )
				{
					durationInDays = 0;
				}

				int durationInMinutes = GetDurationMinutes( project, durationInDays );

				try
				{
					// Note: .Duration uses minutes. .DurationText uses days.
					updatedTaskDuration = ( durationInMinutes != (int) task.Duration );
				}
				catch( Exception e )
				{
					LogManager.Log( Level.Warning, e );
					// Ensure re-evaluate
					updatedTaskDuration = true;
				}

				// Needed for MS Project 2002.  If you leave Days empty in the BusinessObject and set the Project Text 3 field, 
				// MS Project will populate the Days property with garbage when you leave the control.  If this garbage
				// is 2.8E+06 (to 8 hours), it is not possible to set the value to zero days when outdenting a task.
				if( updatedTaskDuration )
				{
					try
					{
						// Cast throws type checked exception (should not).
						task.Duration = durationInMinutes;
					}
					catch
					{
						try
						{
							LogManager.Log( Level.Debug,
								String.Format("ERROR setting {0}\t{1} -> {2}", new Object[] { task.Text1, "Duration", durationInMinutes } ) );
						}
						catch
						{
							LogManager.Log( Level.Debug,
								string.Format("ERROR setting [could not retrieve task identifier]\t{0} -> {1}", "Duration", durationInMinutes ) );
						}
					}
				}
			}

			// If force min is plugging at this level, or this is an empty leaf node, update plug at parent 
			if( updatedTaskDuration ||
				!costItem.IsScheduleLeaf ||
				costItem.EarlyStart == DataAccessManager.EmptyDateTime )
			{
				if( costItem.Parent != null )
				{
					Microsoft.Office.Interop.MSProject.Task parentTask = GetTask((BusinessObject) costItem.Parent);

					// This check prevents change during nested node movement where taskmaps are out of date.
					if( parentTask != null &&
						parentTask.ID == task.OutlineParent.ID )
					{
						UpdateCostItemDuration( parentTask, (CostItem) costItem.Parent, "PlugDays",
							true );
					}
				}
			}

			return updatedTaskDuration;
		}

		// Send the MS Project estimate (dates) to MSAdapter (TalvoNix)
		public void MoveDates()
		{
			if( !MsProjectAppController.Instance.IsSafeToHideOrAccess )
			{
				TalvoNix.UserInterface.Utility.MessageBoxShow(MsProjectAppController.WhyCantHideOrAccess, TalvoNix.UserInterface.UIContent.Attention);
				return;
			}

			if( mProjectApp.ActiveProject.ReadOnly )
			{
				ErrorHandler.Instance.ShowError(
					string.Format(UIContent.MsProjectErrorCouldNotUpdateHDReadOnly, TalvoNix.CommonStrings.Tokens.Components.ProductNameEstimate), null);
				return;
			}

			if( mJobsByProject.ContainsKey( mProjectApp.ActiveProject ) )
			{
				HandleOutstandingEvents();

				try
				{
					Job job = (Job) mJobsByProject[ mProjectApp.ActiveProject ];
					Microsoft.Office.Interop.MSProject.Tasks tasks = mProjectApp.ActiveProject.Tasks;
					CostItem rootItem = mCostItemFactory.GetRootCostItem( job );
					
					ArrayList itemData = new ArrayList();

					// Bind project summary task data to root node
					itemData.Add( GetCostItemData( mProjectApp.ActiveProject.ProjectSummaryTask, rootItem ) );

					for(int row = 1; row <= tasks.Count; row++)
					{
						try
						{
							Microsoft.Office.Interop.MSProject.Task task = tasks[row];

							if( task == null )
							{
								continue;
							}

							CostItem costItem = GetCostItem(job, task);

							if( costItem != null )
							{
								itemData.Add( GetCostItemData(task, costItem) );
							}
						}
						catch( Exception e )
						{
							LogManager.Log( Level.Warning, e );
							LogManager.Log( Level.Debug, string.Format("Error updating {0} data from task {1}.", TalvoNix.CommonStrings.Tokens.Components.ProductNameEstimate, row) );
						}
					}

					// Note: don't update project directly, this may circumvent user access permission to sync cost items with existing estimates.
					CostItemFactory.GetFactory().ProcessScheduleData( job, "Microsoft Project", itemData, null );

					bool accepted;

					BusinessObject lbJob = job;

					lbJob.Factory.ProcessDataColumnEvent( lbJob, "ScheduleLastUpdated",
						BusinessObjectFactory.GetTime(), InputSource.Project, out accepted );
				}
				catch( Exception e)
				{
					ErrorHandler.Instance.ShowError(
						string.Format(UIContent.MsProjectErrorUnexpectedUpdateHD, TalvoNix.CommonStrings.Tokens.Components.ProductNameEstimate), e.ToString());
				}
			}
		}

		private DateTime GetDateTime(object input)
		{
			// Make code more robust against garbage input values, no reason to believe MS Project
			// will not add more types for > January 1, 4700.
			if(!(input is DateTime))
			{
				return DataAccessManager.EmptyDateTime;
			}

			return (DateTime) input;
		}

		private CostItemScheduleData GetCostItemData(Microsoft.Office.Interop.MSProject.Task task, CostItem costItem)
		{
			CostItemScheduleData itemData = new CostItemScheduleData(costItem.UID);

			itemData.SetStart(GetDateTime(task.Start));
			itemData.SetFinish(GetDateTime(task.Finish));
			itemData.SetEarlyStart(GetDateTime(task.EarlyStart));
			itemData.SetEarlyFinish(GetDateTime(task.EarlyFinish));
			itemData.SetLateStart(GetDateTime(task.LateStart));
			itemData.SetLateFinish(GetDateTime(task.LateFinish));
			itemData.SetActualStart(GetDateTime(task.ActualStart));
			itemData.SetActualFinish(GetDateTime(task.ActualFinish));

			if( costItem.SchedulePlugDays )
			{
				Microsoft.Office.Interop.MSProject.Project project = (Microsoft.Office.Interop.MSProject.Project) mProjectsByJob[costItem.JobAttachedTo];
				double durationInDays = GetDurationDays(project, (int) task.Duration);

				itemData.SetPlugDays(durationInDays);
			}

			// Note: Don't get predecessors here, is not addressable by int


			// Neither Complete Through nor Complete can be edited in the .NET scheduling Core Business Object, should not
			// be set in API.

			return itemData;
		}

		// This is needed to ensure progress dates are accurately computed for summary nodes after MSP calculations
		private void UpdateCostItemDuration( Microsoft.Office.Interop.MSProject.Task task, CostItem costItem, string durationFieldToUpdate, bool updateParent )
		{
			try
			{
				if( durationFieldToUpdate != null &&
					task != null )
				{
					bool accepted;

					Microsoft.Office.Interop.MSProject.Project project = (Microsoft.Office.Interop.MSProject.Project) mProjectsByJob[costItem.JobAttachedTo];
					Double durationInDays = GetDurationDays(project, (int) task.Duration);

					mCostItemFactory.ProcessDataColumnEvent( costItem, durationFieldToUpdate, 
						durationInDays,
						InputSource.Project, out accepted );
				}

				if( updateParent )
				{
					CostItem parentCostItem = costItem.Parent as CostItem;

					if( parentCostItem != null )
					{
						Microsoft.Office.Interop.MSProject.Task parentTask = GetTask((BusinessObject) parentCostItem);

						if( parentTask != null )
						{
							UpdateCostItemDuration( parentTask, parentCostItem, "PlugDays", true );
						}
					}
				}

				return;
			}
			catch
			{
			}
		}

		private Double GetDurationDays( string input )
		{
			// It is not valid to pass DurationFormat an unconstrained culture.
			char dummySeparatorChar = '�';
			string dummySeparatorString = new string(dummySeparatorChar, 1);
			string durationDecimalSeparator = mProjectDurationCulture.NumberFormat.NumberDecimalSeparator;

			try
			{
				input = mProjectApp.DurationFormat(input, PjFormatUnit.pjDays);
			}
			catch( Exception ex )
			{
				LogManager.Log(Level.Warning,ex);
			}

			input = input.Replace(durationDecimalSeparator, dummySeparatorString);
			// Need way to remove unwanted non-digit, separator files.  SUP20034601 (DevTrack 148)
			input = new string(input.Where(x => char.IsDigit(x) || x == dummySeparatorChar).ToArray());
			input = input.Replace(dummySeparatorString, durationDecimalSeparator);

			double output = 0.0;

			if( double.TryParse(input, System.Globalization.NumberStyles.Number, 
				mProjectDurationCulture.NumberFormat, out output))
			{
				return output;
			}

			return 0.0;
		}

		// This method only used to check hours min.  If not this issue would not need to be understood.
		private int GetDurationMinutes(Microsoft.Office.Interop.MSProject.Project project, Double days)
		{
			return (int) ( ( days * (double) project.HoursPerDay ) * 60.0 );
		}

		private Double GetDurationDays(Microsoft.Office.Interop.MSProject.Project project, int minutes)
		{
			// Constrain conversion to project hours per day, not local culture (which can be different)
			return ( ( minutes / 60.0 ) / (double) project.HoursPerDay );
		} 

		private void OutdentChildren(Microsoft.Office.Interop.MSProject.Task task)
		{
			while(task.OutlineChildren.Count > 0)
			{
				bool outdented = false;

				foreach(Microsoft.Office.Interop.MSProject.Task t in task.OutlineChildren)
				{
					try
					{
						t.OutlineOutdent();
						outdented = true;
					}
					catch(Exception e)
					{
						LogManager.Log(Level.Warning, e.Message);
					}
				}

				if( !outdented )
				{
					break;
				}
			}
		}

		private void HandleJobIsDirty( JobIsDirtyEventArgs args )
		{
			HandleJobIsDirtyGUI( args );
		}

		private void HandleJobIsDirtyGUI(JobIsDirtyEventArgs args)
		{
			if( !VerifyProjectIsRunning() )
			{
				return;
			}

			if(mProjectsByJob.ContainsKey(args.Job))
			{
				DisableProjectEvents();

				Microsoft.Office.Interop.MSProject.Project project = (Microsoft.Office.Interop.MSProject.Project) mProjectsByJob[args.Job];
				bool tried = false;

				while(true)
				{
					try
					{
						if(!project.Saved)
						{
							args.IsDirty = true;
						}
					}
					catch(Exception e)
					{
						if( !VerifyProjectIsRunning() ||
							!MsProjectAppController.Instance.IsSafeToHideOrAccess )
						{
							break;
						}

						if( !tried )
						{
							LogManager.Log( Level.Debug, e );
							tried = true;
						}

						continue;
					}

					break;
				}

				EnableProjectEvents();
			}
		}

		private bool VerifyProjectIsRunning()
		{
			return mInstance != null &&
				!mDisposing &&
				MsProjectAppController.Instance.VerifyProjectIsRunning();
		}

		private void HandleJobSavedGUI( Job job )
		{
			if( !VerifyProjectIsRunning() )
			{
				return;
			}

			if(MsProjectUIController.IsInitialized && mProjectsByJob.ContainsKey(job))
			{
				Microsoft.Office.Interop.MSProject.Project project = (Microsoft.Office.Interop.MSProject.Project) mProjectsByJob[job];
				string fullName = null;

				int tryCount = 0;
				bool success = false;
				Thread.Sleep(0);

				while(!success)
				{
					try
					{
						if(project.ReadOnly)
						{
							return;
						}

						success = true;
						fullName = project.FullName;
					}
					catch
					{
						tryCount++;

						if (tryCount > 20)
						{
							throw;
						}
					}
				}

				HandleOutstandingEvents();
				DisableProjectEvents();

				try
				{
					Microsoft.Office.Interop.MSProject.Project oldProject = GetActiveProject();

					if(oldProject != null)
					{
						if(project.Path != oldProject.Path)
						{
							project.Activate();
						}

						if(GetActiveProject().FullName == project.FullName)
						{
							mProjectApp.FileSave();
						}
						else
						{
							project.SaveAs(fullName, PjFileFormat.pjMPP);
						}

						// Save/backup file to data server
						BusinessObjectFactory.UploadJobFile(job, job.Code + ".mpp");

						if( GetActiveProject() != oldProject )
						{
							oldProject.Activate();
						}
					}
				}
				catch(Exception e)
				{
					ErrorHandler.Instance.ShowError(UIContent.MsProjectErrorSaving,
						string.Format(UIContent.MsProjectErrorSavingDetail, e.ToString()));
				}
				finally
				{
					EnableProjectEvents();
				}
			}
		}

		public void HandleJobClosingGUI(Job job)
		{
			if( !VerifyProjectIsRunning() )
			{
				return;
			}

			if(MsProjectUIController.IsInitialized && mProjectsByJob.ContainsKey(job))
			{
				DisableProjectEvents();

				Microsoft.Office.Interop.MSProject.Project oldProject = GetActiveProject();

				if( !RemoveProject(job) && 
					mProjectApp.ActiveProject != oldProject )
				{
					oldProject.Activate();
				}

				if(mProjectApp.Projects.Count == 0)
				{
					Dispose();
					return;
				}

				EnableProjectEvents();
			}
		}

		private bool RemoveProject(Job job)
		{
			bool activatedReturn = true;

			Microsoft.Office.Interop.MSProject.Project active = GetActiveProject();
			Microsoft.Office.Interop.MSProject.Project project = (Microsoft.Office.Interop.MSProject.Project) mProjectsByJob[job];

			BusinessObjectFactory.UnlockTask("Schedule" + job.Code);

			mCostItemFactory.RemoveCostItemLevelChangedEventHandler(job, mCostItemLevelChangedHandler);
			mCostItemFactory.RemoveCostItemsMovedEventHandler(job, mCostItemsMovedHandler);

			mCostItemFactory.RemoveBusinessObjectsUpdatedEventHandler(job, mCostItemsUpdatedHandler);
			mCostItemFactory.RemoveBusinessObjectsCreatedEventHandler(job, mCostItemsCreatedHandler);
			mCostItemFactory.RemoveBusinessObjectsDeletedEventHandler(job, mCostItemsDeletedHandler);

			mJobsByProject.Remove(project);
			mProjectsByJob.Remove(job);

			try
			{
				if( active.FullName != project.FullName )
				{
					project.Activate();
					activatedReturn = false;
				}

				MsProjectAppController.Instance.WaitForInputIdle();

				if( mProjectApp.ActiveProject != null )
				{
					mProjectApp.FileClose( PjSaveType.pjDoNotSave, mEmpty );
				}

				OfficeUtils.Nr(project);
			}
			catch(Exception e)
			{
				LogManager.Log(e);
			}

			return activatedReturn;
		}

		private void Dispose()
		{
			if( mInstance != null )
			{
				mDisposing = true;
				using(new WaitCursor())
				{
					JobFactory.GetFactory().JobIsDirty -= new JobIsDirtyEventHandler(HandleJobIsDirty);
					JobFactory.GetFactory().JobSavedGUI -= new JobEventHandler(HandleJobSavedGUI);
					JobFactory.GetFactory().JobClosingGUI -= new JobEventHandler(HandleJobClosingGUI);
					DialogManager.Instance.CloseAllDialogs -= new DialogManager.CloseAllDialogsEventHandler(HandleCloseAllDialogs);
					JobFactory.GetFactory().BusinessObjectsUpdated -= new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleJobsUpdated);

					DisableProjectEvents();

					try
					{
						ArrayList currentJobs = new ArrayList(mProjectsByJob.Keys);

						foreach(Job job in currentJobs)
						{
							RemoveProject(job);
						}
					}
					catch(Exception e)
					{
						LogManager.Log(e);
					}
					finally
					{
						MsProjectAppController.Instance.Dispose();
						MsProjectUIController.Instance.Dispose();

						OfficeUtils.Nr(mProjectApp);
						mProjectApp = null;
						mInstance = null;

						System.GC.Collect();
					}
				}
			}
		}

		private ArrayList GetJobsWithDirtyProjects(bool verifyProjectIsRunning, out ArrayList allJobs)
		{
			ArrayList jobsWithDirtyProjects = null;
			allJobs = null;

			if( !verifyProjectIsRunning || VerifyProjectIsRunning() )
			{
				foreach(Microsoft.Office.Interop.MSProject.Project p in mProjectApp.Projects)
				{
					try
					{
						Job j = (Job) mJobsByProject[p];

						if(j != null)
						{
							if( allJobs == null )
							{
								allJobs = new ArrayList();
							}

							allJobs.Add(j);
							if(!p.ReadOnly && !p.Saved)
							{
								if( jobsWithDirtyProjects == null )
								{
									jobsWithDirtyProjects = new ArrayList();
								}
		
								jobsWithDirtyProjects.Add(j);
							}
						}
					}
					catch
					{
					}
				}
			}

			return jobsWithDirtyProjects;
		}

		private void HandleCloseAllDialogs(object sender, CloseAllDialogsEventArgs args)
		{
			if( !MsProjectAppController.Instance.IsSafeToHideOrAccess )
			{
				// Give MSP a chance to open up
				Thread.Sleep(1000);
			}

			if( !MsProjectAppController.Instance.IsSafeToHideOrAccess )
			{
				TalvoNix.UserInterface.Utility.MessageBoxShow(MsProjectAppController.WhyCantHideOrAccess, TalvoNix.UserInterface.UIContent.Attention);
				args.CanBeClosed = false;
				return;
			}

			bool areAllClosed = true;

			if(args.JobCode == null)
			{
				ArrayList allOpenJobs;
				ArrayList jobsWithDirtyProjects = GetJobsWithDirtyProjects(false, out allOpenJobs);

				if(jobsWithDirtyProjects != null)
				{
					Job[] dirty = (Job[]) jobsWithDirtyProjects.ToArray(typeof(Job));

					if(!CheckListBoxController.Instance.SaveJob(dirty, UIContent.SavingDirtyProjectsMessage, false))
					{
						args.CanBeClosed = areAllClosed = false;
					}
				}

				if(areAllClosed)
				{
					Dispose();
				}
			}
			else if(JobFactory.GetFactory().IsLoaded(args.JobCode))
			{
				JobIsDirtyEventArgs jargs = new JobIsDirtyEventArgs(
						   JobFactory.GetFactory().GetJob(args.JobCode));
				HandleJobIsDirtyGUI(jargs);

				if(jargs.IsDirty)
				{
					Job[] jobs = new Job[]{ jargs.Job };

					if(!CheckListBoxController.Instance.SaveJob(jobs, UIContent.SavingDirtyProjectsMessage, false))
					{
						args.CanBeClosed = areAllClosed = false;
					}
				}

				if(areAllClosed)
				{
					HandleJobClosingGUI(jargs.Job);
				}
			}
		}

		private void HandleDisposeRequested(object sender, System.EventArgs e)
		{
			Dispose();
		}

		private void HandleJobsUpdated( BusinessObjectsUpdatedEventArgs args )
		{
			if( mUIController != null )
			{
				foreach ( BusinessObjectUpdatedEventArgs boArgs in args.UpdatedArgsList )
				{
					Job job = (Job) boArgs.UpdatedObject;

					if( mProjectsByJob.Contains( job ) )
					{
						if( boArgs.IsChanged( "FcastStart" ) )
						{
							GuiThreadInvoker.BeginInvoke( new JobEventHandler( SetProjectStart ), job );
						}

						if( boArgs.IsChanged( "Schedule" ) && 
							!job.IsActiveScheduler( "Microsoft Project" ) )
						{
							GuiThreadInvoker.BeginInvoke( new JobEventHandler( HandleSchedulingSystemChanged ), job );
						}
					}
				} 
			}
		}

		/// <summary>
		/// * If this action was performed by event listener, must invoke onto GUI thread.
		/// </summary>
		public void HandleSchedulingSystemChanged( Job job )
		{
			var result = TalvoNix.UserInterface.Utility.MessageBoxShow(string.Format(UIContent.MsProjectPromptSaveIntegratedScheduleChangedText,
					job.Schedule),
				UIContent.MsProjectPromptSaveIntegratedScheduleChangedTitle,
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question);

			if( DialogResult.Yes == result )
			{
				HandleJobSavedGUI( job );
			}

			HandleJobClosingGUI( job );
		}
	}
}
