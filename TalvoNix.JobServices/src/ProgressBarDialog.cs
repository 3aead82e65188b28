using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	#region Summary
	// We're implementing this class as a singleton. It's legacy UI which was designed
	// around a static interface whereby (for example) anyone could call 
	// ProgressBarDialog.Instance.Init followed by ProgressBarDialog.Instance.Step an arbitrary
	// number of times, followed by a final ProgressBarDialog.Instance.WorkCompleted, without
	// worrying about keeping track of a ProgressBarDislog reference. But some modules (namely,
	// the managers) are implemented with concurrent threads, so it would be nice to allow each thread
	// the opportunity to use its own Instance. Full implementation of a perThread singleton
	// requires explicitly handling a) mdiMain's invocation which is normally done asynchronously
	// via BeginInvoke, and b) calls to BusinessObject.GetAllRecords & GetOneRecord, which need to
	// be marshaled back to the main UI thread. Until we support these extra features, it gets a little
	// tricky maintaining the collection of ProgressBarDialog instances.
	//
	// The strategy is as follows: ProgressBarDialog instances will contain all the functionality
	// wrapped in instance methods with the same signature as the previous class (static) methods.
	// With the exception of CreateProgressBar (no longer needed), the class method signatures are
	// re-implemented as wrappers around their instance counterparts, with each wrapper providing
	// three services:
	//
	// 1) Marshaling calls through BusinessObjectFactory.RequestWork, with UIHelper.Invoke (or
	//		UIHelper.BeginInvoke, detailed below) as the BusinessObject.RequestDelegate
	// 2) Checking UIHelper.IsUserInteractionAllowed. If false, just return immediately and do nothing
	//		to prevent unneeded calls `just before' closing.
	// 3) Retrieving The Thread-appropriate ProgressBarDialog instance through the Instance
	//		class property (shown below), managed with a HashTable of ProgressBarDialog instances,
	//		keyed by their Threads. Implementation of WorkCompleted removes an individual instance
	//		from this collection.
	//
	// Special behavior is applicable to both InitOnBusinessObjectThread and WorkCompletedOnBusinessObjectThread:
	// Each Request is called with RequiresMainThread true, but SynchronousOnMainUIThread false. If
	// the class method calling these instance methods is on the main UI thread, both the display
	// and dispose actions must be performed asynchronously. If the original request came from
	// a context other than the main UI thread, then the display and dispose actions should be
	// performed synchronously, from the perspective of that original calling context. Since there
	// can be multiple calls issued from multiple non-main threads, we cannot make every call
	// synchronous and still enforce a discipline on what the main UI thread should do. Therefore,
	// every InitOnBusinessObjectThread or WorkCompleted requires an extra call to
	// BusinessObjectFactory.IsCurrentWorkRequestFromLocalClient to determine whether this is one
	// of these counterintuitive cases.
	// 
	// It is finally important to match within each class method family what kind of method call occurs
	// (Invoke vs. BeginInvoke) in Case 1 above. An Invoke preceded by a WorkCompleted or Close
	// operation, for example, will block unnecessarily until the Close is finished. Because of the
	// counterintuitive circumstances documented earlier, however, some calls will need to be
	// make with an InvokeOrBeginInvoke operation using the IsCurrentWorkRequestFromLocalClient
	// result as the selector.
	// 
	// Once all the class methods are rewritten as instance methods, and all calls to the class methods
	// are rewritten as calls of these instance methods, the interface should work smoothly with
	// multiple concurrent threads, and leans on tested and proven BusinessObjectFactory marshaling
	// mechanisms that will hopefully simply extend once Form-based type retrieval is supported.
	// Thereafter, InitOnBusinessObjectThread, StepOnBusinessObjectThread, and
	// WorkCompletedOnBusinessObjectThread should all be documented elsewhere.
	#endregion
	public class ProgressBarDialog : ProgressBarForm
	{
		private const int MaxSteps = 100;
		private const int MaxStepFactor = 20;

		private int		    mCurrentLevel;
		private int		    mMainStepFactor;
		private int		    mMainStepCounter;
		private int		    mSubStepFactor;
		private int		    mSubStepCounter;
		private string	    mLevel1Message;
		private bool		mExceptionThrown;
		private bool        mIsMdiParentForegroundWindow;
		private string		mCustomCaption;

		// perform C#-required procedure to inherit a forcibly-public constructor
		// so that it can be used in the `new ProgressBarDialog' specification below
		protected ProgressBarDialog()
		{
		}

		#region Summary
		/* 
		 * This class is ill-named, since it not acts as the factory for ProgressBarDialog instances, but
		 * also serve as a mechanism for retrieving a single ProgressBarDialog instance as well. It is not
		 * implemented as a proper singleton, so the way to think of this class member is as a
		 * per-thread lazy instance factory
		 */
		#endregion

		public static ProgressBarDialog Instance
		{
			get
			{
				ProgressBarDialog sProgress = null;

				lock (mInstances.SyncRoot)
				{
                    // Instances are keyed by the calling Thread, so each thread gets its own
                    // dialog; the lock makes the lookup and the add atomic, so two callers cannot
                    // both create an entry for the same key.
                    sProgress = (ProgressBarDialog)(mInstances[Thread.CurrentThread]);

                    if (sProgress == null)
					{
						sProgress = new ProgressBarDialog();
						mInstances.Add(Thread.CurrentThread, sProgress);
					}
				}
				return sProgress;
			}
		}

		#region Summary
		// We introduce IsInstanceVisible so that we can check for "more work to do" declaratively,
		// surfacing the HashTable enumeration code into the main thread.
		#endregion

		public static bool IsInstanceVisible
		{
			get
			{
				lock (mInstances.SyncRoot)
				{
					// Enumeration runs under the same lock as Add and Remove, so the Hashtable
					// cannot change while it is being walked.
					foreach (ProgressBarDialog sInstance in mInstances.Values)
					{
						if (!sInstance.IsDisposed && sInstance.Visible)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		private Exception CreateNumberOfStepsException()
		{
			mExceptionThrown = true;
			return new ApplicationException("Parameter (numberOfSteps) must be greater than -1.");
		}
  
		private Exception CreateProcessingOutOfOrderException()
		{
			mExceptionThrown = true;
			return new ApplicationException("The \"Init\" method must be called before \"Step\" or \"WorkCompleted\".");
		}

		// Since the "stringParams" argument of Init is a variadic argument (a param array) we
		// cannot statically (conceptually) type this request. Instead, we need to check at run-time
		// to see if "stringParams" is a null reference, or if it isn't a null reference that its
		// length property is non-zero. Otherwise, we need to access RequestWork with what
		// would be the NullReference value of null (which would otherwise be represented as
		// stringParams.GetType() for C# and type(stringParams) for VB.NET). We call this the
		// NullRepresenation within these two methods.

		public static void InitOnBusinessObjectThread(int numberOfSteps, string taskTitle, params object[] stringParams)
		{
			if (!BusinessObjectFactory.IsBusinessObjectThread)
			{
				// RequestWork receives the parameter type in place of a null argument, so a null
				// title or null params array is passed as typeof(String) or typeof(object[])
				// rather than as null.
				object sTaskTitleRepresentation = (object)taskTitle ?? typeof(String);
				object sStringParamsRepresentation = (object)stringParams ?? typeof(object[]);

				BusinessObjectFactory.RequestWork(null, typeof(ProgressBarDialog), "InitOnBusinessObjectThread", true, true, numberOfSteps, sTaskTitleRepresentation, sStringParamsRepresentation);
			}
			else
			{
				Instance.Init(numberOfSteps, taskTitle, stringParams);
			}
		}

		public static void StepOnBusinessObjectThread(string veryShortMessage, params object[] stringParams)
		{
			if (!BusinessObjectFactory.IsBusinessObjectThread)
			{
                // Same null representation as in InitOnBusinessObjectThread.
                object sVeryShortMessageRepresentation = (object)veryShortMessage ?? typeof(String);
                object sStringParamsRepresentation = (object)stringParams ?? typeof(object[]);

				BusinessObjectFactory.RequestWork(null, typeof(ProgressBarDialog), "StepOnBusinessObjectThread", true, true, sVeryShortMessageRepresentation, sStringParamsRepresentation);
			}
			else
			{
				Instance.Step(veryShortMessage, stringParams);
			}
		}

		public static void WorkCompletedOnBusinessObjectThread()
		{
			if (!BusinessObjectFactory.IsBusinessObjectThread)
			{
				BusinessObjectFactory.RequestWork(null, typeof(ProgressBarDialog), "WorkCompletedOnBusinessObjectThread", true, true);
			}
			else
			{
				Instance.WorkCompleted();
			}
		}

		public void Init(int numberOfSteps, string taskTitle, params object[] stringParams)
		{
			// check IsUserInteractionAllowed as soon as possible, since there can be a scenario in which
			// the job has already closed, and this Progress Bar instance has already been disposed.

			if (!UIHelper.IsUserInteractionAllowed)
			{
				return;
			}

			// Hiding before throwing keeps a half-initialized dialog off screen; the flag set by
			// the exception factory stops later Step and WorkCompleted calls from throwing again.
			if (numberOfSteps < 0)
			{
				this.Visible = false;
				throw CreateNumberOfStepsException();
			}

			// numberOfSteps of 0 since some DLLs in circulation may not have been compiled with
			// the latest Common library, to support incremental roll-out of new code changes
			if (numberOfSteps == 0 && !IsVisible)
			{
				pbarMainTask.Maximum = numberOfSteps;
				return;
			}

			#region check formatting
			if (stringParams != null && stringParams.Length != 0)
			{
				taskTitle = string.Format(taskTitle, stringParams);
			}

			#endregion

			// Only the first Init on a hidden dialog resets and shows it; later Inits nest as
			// sub-tasks.
			if (!IsVisible)
			{
				mMainStepCounter = 0;

				if (numberOfSteps > MaxSteps)
				{
					// Factor is numberOfSteps/100 rounded, capped at MaxStepFactor, so the bar
					// advances once every factor calls. Example: 1,250 steps gives factor 13 (12.5
					// rounds to even 12? no: Math.Round uses banker's rounding, so 12.5 becomes
					// 12) and Maximum 1250/12 = 104; 5,000 steps gives 50, capped to 20, and
					// Maximum 250, which exceeds MaxSteps.
					mMainStepFactor = (int)Math.Round((double)numberOfSteps/100.0, 0);
					if (mMainStepFactor > MaxStepFactor) mMainStepFactor = MaxStepFactor;
					numberOfSteps = numberOfSteps / mMainStepFactor; 
				}
				else
				{
					mMainStepFactor = 1; 
				}
                
                pbarMainTask.Maximum = numberOfSteps;
				pbarMainTask.Minimum = 0;
				pbarMainTask.Value = 0;
				pbarMainTask.Step = 1;

				mCustomCaption = taskTitle;
                this.Text = taskTitle;
                pbarSubTask.Hide();
				lblMessage.Text = "";
				mCurrentLevel = 1;

				mExceptionThrown = false;

				SetIsMdiParentForegroundWindow();

				DialogManager.Instance.RefreshMainMdiWindow();
				Cursor = Cursors.WaitCursor;

				TopMost = true;

                // re-affirming the choice to showInTaskbar as false
                ShowInTaskbar = false;

                Show();
			}
			else
			{
				mCurrentLevel ++;	

				// Only level 2 gets its own bar. Deeper levels only rewrite the message and keep
				// advancing the sub bar, so the level count must still be unwound by a matching
				// WorkCompleted for each Init.
				if (mCurrentLevel == 2)
				{
					mSubStepCounter = 0;
    
					if (numberOfSteps > MaxSteps)
					{
						// Same scaling as the main bar, kept in its own factor and counter so
						// nested work does not disturb main-bar progress. Banker's rounding
						// applies, so 150 steps gives factor 2 and Maximum 75, while 250 steps
						// also gives factor 2 and Maximum 125.
						mSubStepFactor = (int)Math.Round((double)numberOfSteps/100.0, 0);
						if (mSubStepFactor > MaxStepFactor) mSubStepFactor = MaxStepFactor;
						numberOfSteps = numberOfSteps / mSubStepFactor; 
					}
					else
					{
						mSubStepFactor = 1; 
					}
                    
                    pbarSubTask.Maximum = numberOfSteps;
					pbarSubTask.Minimum = 0;
					pbarSubTask.Value = 0;
					pbarSubTask.Step = 1;
		
					// The level-1 text is saved so sub-task messages can be prefixed with it and
					// restored by WorkCompleted.
					mLevel1Message = lblMessage.Text;
					lblMessage.Text = mLevel1Message + " - " + taskTitle;
					pbarSubTask.Show();
				}
				else
				{
					lblMessage.Text = mLevel1Message + " - " + taskTitle;
				}
			}

			Refresh();

			// When running off the GUI thread, pump messages here so the window repaints during
			// long work.
			if (GuiThreadInvoker.InvokeRequired)
			{
				Application.DoEvents();
			}
		}

		private void SetIsMdiParentForegroundWindow()
		{
			Form sActiveMdiChild = DialogManager.Instance.ActiveMdiParent;

			// Called from a non-GUI thread, the method requeues itself on the GUI thread and
			// returns; the flag is then set asynchronously, possibly after Show.
			if (GuiThreadInvoker.InvokeRequired)
			{
				GuiThreadInvoker.BeginInvoke(new MethodInvoker(SetIsMdiParentForegroundWindow));
			}
			else if (sActiveMdiChild != null && sActiveMdiChild.IsHandleCreated)
			{
				// Records whether the MDI parent had focus, so WorkCompleted only reactivates it
				// when it was in the foreground before the work began.
				mIsMdiParentForegroundWindow = (Win32.GetForegroundWindow() == sActiveMdiChild.Handle);
			}
		}

		#region Summary
		// While researching the popup diaglog stacking backwards
		// issue, the IsVisible accessor was changed to include a check of DialogManager.Instance.ActiveMdiParent.
		// This was to help address situations where the dialog was not visible, but its parent window
		// was, resulting in its pop-up being mixed in with DialogManager.IsAnyUserDialogOpen, which
		// currently doesn't work, because most DMs have a custom implementation that needs to be
		// re-engineered.
		#endregion

		private bool IsVisible
		{
			get
			{
				// A minimized MDI parent counts as visible, so calls are not treated as out of
				// order while the application is minimized.
				return Visible || DialogManager.Instance.ActiveMdiParent?.WindowState == FormWindowState.Minimized;
			}
		}

		public void Step(string veryShortMessage, params object[] stringParams)
		{
			try
			{
				if (!UIHelper.IsUserInteractionAllowed)
				{
					return;
				}

				// check pbarMain.Maximum since some DLLs in circulation may not have been compiled with
				// the latest Common library, to support incremental roll-out of new code changes
				if (pbarMainTask.Maximum == 0 && !IsVisible)
				{
					return;
				}

				// Step without a prior Init throws, but the catch below only logs it, so callers
				// never see this exception from Step.
				if (!IsVisible && !mExceptionThrown)
				{
					throw CreateProcessingOutOfOrderException();
				}
                
                #region apply formatting
                if (stringParams != null && stringParams.Length != 0)
                {
                    veryShortMessage = string.Format(veryShortMessage, stringParams);
                }
                #endregion

                switch (mCurrentLevel)
				{
					case 1:
						mMainStepCounter ++;

						// The zero check guards the modulo; a factor stays 0 only when Step runs
						// before any Init set it, since Init always assigns at least 1.
						if (mMainStepFactor == 0 || mMainStepCounter % mMainStepFactor == 0)
						{
							lblMessage.Text = veryShortMessage;
							pbarMainTask.PerformStep();
							Refresh();
						}
						break;					

					case 2:
						mSubStepCounter ++;

						// Zero guard for the modulo, as on the main level; mSubStepFactor is 0
						// until the first nested Init.
						if (mSubStepFactor == 0 || mSubStepCounter % mSubStepFactor == 0)
						{
							if (veryShortMessage != null)
							{
								lblMessage.Text = mLevel1Message + " - " + veryShortMessage;
							}
							else
							{
								lblMessage.Text = mLevel1Message;
							}

							pbarSubTask.PerformStep();
							Refresh();
						}
						break;

					// This is reached at level 0 or below, which happens when Step follows
					// WorkCompleted without a new Init.
					default:
						// In some cases (particularly batch printing of StateCharts), we don't
						// call ProgressBarDialog.Init to match the .Step with the
						// ProgressBarDialog.WorkCompleted operation we issue from the NetworkServices.cs
						// layer.
						if (veryShortMessage != null)
						{
							lblMessage.Text = mLevel1Message + " - " + veryShortMessage;
						}
						else
						{
							lblMessage.Text = mLevel1Message;
						}

						Refresh();
						break;
				}

				if (GuiThreadInvoker.InvokeRequired)
				{
					Application.DoEvents();
				}
			}
			catch
			{
				LogManager.Log(Level.Debug, "Unable to update progress info (could be quitting app)");
			}
		}

		public void WorkCompleted()
		{
			// The instance is still removed when interaction is disallowed, so a thread's stale
			// dialog is not reused by its next Init.
			if (!UIHelper.IsUserInteractionAllowed)
			{
				RemoveInstance();
				return;
			}

			// checking pbarMain.Maximum to since some DLLs in circulation may not have been compiled with
			// the latest Common library, to support incremental roll-out of new code changes
            if (pbarMainTask.Maximum == 0 && !IsVisible)
			{
				RemoveInstance();
				return;
			}

			if (!IsVisible && !mExceptionThrown)
			{
				throw CreateProcessingOutOfOrderException();
			}

			bool progressBarClosedPrematurely = false;

			// Each WorkCompleted unwinds one Init level; level 0 closes the dialog and level 1
			// drops back to the main bar.
			mCurrentLevel --;

			switch (mCurrentLevel)
			{
				case 0:
					// Fill the bar before closing so the user sees the task finish even when fewer
					// steps were reported than expected.
					if (pbarMainTask.Value < pbarMainTask.Maximum)
					{
						progressBarClosedPrematurely = true;
						pbarMainTask.Value = pbarMainTask.Maximum;
					}
					break;

				case 1:
					lblMessage.Text = mLevel1Message;
 					pbarSubTask.Value = pbarSubTask.Maximum;
					break;
			}

			Refresh();

			switch (mCurrentLevel)
			{
				case 0:
					if (progressBarClosedPrematurely)
					{
						// Brief pause so the filled bar is visible before the window closes.
						Thread.Sleep(250);
					}

                    // Closing and removal happen before the parent is reactivated, so focus does
                    // not return to the progress window.
                    RemoveInstance();

					Form sForm = DialogManager.Instance.ActiveMdiParent;

					// The parent is only reactivated when the work did not come from a remote
					// client's request on the business thread.
					if (mIsMdiParentForegroundWindow && (!BusinessObjectFactory.IsBusinessObjectThread || BusinessObjectFactory.IsCurrentWorkRequestFromLocalClient) && sForm != null)
					{
						GuiThreadInvoker.InvokeOrBeginInvoke(new MethodInvoker(sForm.Activate));
					}
					break;

				case 1:
					pbarSubTask.Hide();
					break;
			}
		}

		/// <summary>
		/// The entry is removed under the current thread's key, so this must run on the same thread
		/// that fetched Instance; on any other thread the entry is left in the table.
		/// </summary>
		private void RemoveInstance()
		{
			Close();

			lock (mInstances.SyncRoot)
			{
				mInstances.Remove(Thread.CurrentThread);
			}
		}

		#region private static fields
		private static Hashtable mInstances = new Hashtable();
		#endregion
	}
}
