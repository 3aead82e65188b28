/*
 * Saves the state of a job's timesheet register dialogs and later reapplies it, around work that
 * may change timesheets. A static, lock-guarded stack holds the live contexts. The constructor
 * records the register filter, whether a child register dialog is open and the sorted UIDs of
 * displayed timesheets, then pushes itself; the static WasChanged and RecordTimesheetUids read the
 * newest context on the stack. Dispose pops the context and calls Restore, which reapplies the
 * saved filter on the GUI thread. Static helpers find and close a job's dialogs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.TimesheetServices.GUI;
using TalvoNix.UserInterface;

namespace TalvoNix.TimesheetServices
{
	#region TimesheetWarehouseContext

	/// <summary>
	/// Used to save timesheet data source states.
	/// Begin: grid filters, timesheet uids, details loaded state.
	/// Continue: possibly update fields in same grid
	/// End: any update was made, populate prior grid filters.
	/// </summary>
	public class TimesheetWarehouseContext : IDisposable 
	{
		public TimesheetWarehouseContext(Job job) : this(job, false)
		{
		}

		public TimesheetWarehouseContext(Job job, bool markAsChanged) 
		{
			this.mJob = job;

			TimesheetFilterInfo filterInfo = null;

			// Factories are visited in TimesheetBatchHelper's order. If more than one
			// TimesheetRegisterDialog is open, the last one visited supplies both the filter info
			// and the view filter.
			TimesheetBatchHelper.GetFactoriesInOrder().ForEach(delegate(TSFactory tf)
			{
				Form form = DialogManager.Instance.GetRegisterDialog(job, tf);
				if (form != null)
				{
					if (form is TimesheetRegisterDialog)
					{
						filterInfo = (form as TimesheetRegisterDialog).GetTimesheetFilterInfo();
						this.mViewFilter = (form as TimesheetRegisterDialog).GetFilter();						
					}
					else if (tf is ITimesheetChildFactory)
					{
						// An open register dialog of a child factory that is not a
						// TimesheetRegisterDialog counts as loaded details.
						this.mAreDetailsLoaded = true;
					}
				}
			});

			this.mRecordTimesheetUids = GetRecordTimesheetUids(job);

			// A Clone is stored rather than the dialog's own instance. When no
			// TimesheetRegisterDialog was found a default TimesheetFilterInfo is used, so Restore
			// always has filter info to apply.
			this.mFilterInfo = (filterInfo == null) ? new TimesheetFilterInfo() : (TimesheetFilterInfo)filterInfo.Clone();

			if (markAsChanged)
			{ 
				this.mWasChanged = true;
			}

			// Pushed only after every field is set, so the static properties never read a partly
			// built context.
			lock (mLock)
			{
				mContexts.Add(this);
			}
		}

		/// <summary>
		/// Collects the non-empty timesheet UIDs of every displayed object across the factories
		/// into a sorted list without duplicates. BinarySearch returns the complement of the
		/// insertion point when a UID is missing: for [A, C] and a new B it returns -2, ~(-2) is 1,
		/// and inserting B at 1 gives [A, B, C]. A UID already present yields a non-negative index
		/// and is skipped. Every displayed object must be a TSObject for the loop's cast.
		/// </summary>
		public static Guid[] GetRecordTimesheetUids(Job job)
		{
			List<Guid> timesheetUids = new List<Guid>();

			TimesheetBatchHelper.GetFactoriesInOrder().ForEach(delegate(TSFactory tf)
			{
				List<BusinessObject> list =
					RecordDialogController.GetDisplayedBusinessObjects(job, tf);
				if (list != null && list.Count > 0)
				{
					foreach (TSObject tsObject in list)
					{
						Guid timesheetUid = tsObject.GetTimesheetUID();
						Guid emptyUid = Guid.Empty;
						if (!emptyUid.Equals(timesheetUid))
						{
							int index = timesheetUids.BinarySearch(timesheetUid);
							if (index < 0)
							{
								timesheetUids.Insert(~index, timesheetUid);
							}
						}
					}
				}
			});

			return timesheetUids.ToArray();
		}

		/// <summary>
		/// Acts on the newest context on the stack. With no context, the getter returns false and
		/// the setter does nothing.
		/// </summary>
		public static bool WasChanged
		{
			get
			{
				lock (mLock)
				{
					return (mContexts.Count > 0) ? mContexts[mContexts.Count - 1].mWasChanged : false;
				}
			}
			set
			{
				lock (mLock)
				{
					if (mContexts.Count > 0)
					{
						mContexts[mContexts.Count - 1].mWasChanged = value;
					}
				}
			}
		}

		public static Guid[] RecordTimesheetUids
		{
			get
			{
				lock (mLock)
				{
					// Returns the context's own array; with no context, an empty array.
					return (mContexts.Count > 0) ? mContexts[mContexts.Count - 1].mRecordTimesheetUids : new Guid[] { };
				}
			}
		}

		public void Restore()
		{
			// Off the GUI thread, Restore queues itself with BeginInvoke and returns at once, so
			// the filter may not be restored yet when the caller continues.
			if (GuiThreadInvoker.InvokeRequired)
			{
				GuiThreadInvoker.BeginInvoke(new MethodInvoker(this.Restore));
			}
			else
			{
				if (this.mWasChanged)
				{
					// Turn off the flag.
					this.mWasChanged = false;

					// Don't know if we will be able to restore. Whatever happens next, we're done trying.
					if (this.mJob != null && this.mJob.IsLoaded)
					{
						// restore filter
						TimesheetRegisterDialog form = DialogManager.Instance.GetRegisterDialog(this.mJob,
							TimesheetFactory.GetFactory()) as TimesheetRegisterDialog;

						// Only the TimesheetFactory register is looked up. If that dialog is not a
						// TimesheetRegisterDialog or has been disposed, the saved state is dropped
						// without being applied.
						if (form != null && !form.IsDisposed)
						{
							form.SetTimesheetFilter(this.mFilterInfo, this.mViewFilter, this.mAreDetailsLoaded);
						}
					}

					this.mFilterInfo = null;
					this.mViewFilter = null;
					this.mAreDetailsLoaded = false;
					this.mRecordTimesheetUids = new Guid[]{};
				}
			}
		}

		public static bool IsAnyFormOpen(Job job)
		{
			return IsAnyFormOpen(job, false);
		}

		/// <summary>
		/// childrenOnly narrows only the register check; record dialogs of all factories are always
		/// counted. The register check runs first and short-circuits.
		/// </summary>
		public static bool IsAnyFormOpen(Job job, bool childrenOnly)
		{
			return IsAnyRegisterOpen(job, childrenOnly) || IsAnyRecordOpen(job);
		}

		public static bool IsAnyRegisterOpen(Job job, bool childrenOnly)
		{
			List<Form> dialogs = GetOpenRegisterDialogs(job, childrenOnly);
			return (dialogs != null && dialogs.Count > 0);
		}

		public static bool IsAnyRecordOpen(Job job)
		{
			List<Form> dialogs = GetOpenRecordDialogs(job, false);
			return (dialogs != null && dialogs.Count > 0);
		}

		public static List<Form> GetOpenRegisterDialogs(Job job, bool childrenOnly)
		{
			List<Form> dialogs = new List<Form>();

			TimesheetBatchHelper.GetFactoriesInOrder(childrenOnly).ForEach(delegate(TSFactory tf)
			{
				Form form = DialogManager.Instance.GetRegisterDialog(job, tf);
				if (form != null)
				{
					dialogs.Add(form);
				}
			});

			return dialogs;
		}

		/// <summary>
		/// Walks every business object of each factory for the job and keeps those with a visible
		/// record dialog, so the work grows with the number of objects.
		/// </summary>
		public static List<Form> GetOpenRecordDialogs(Job job, bool childrenOnly)
		{
			List<Form> dialogs = new List<Form>();

			TimesheetBatchHelper.GetFactoriesInOrder(childrenOnly).ForEach(delegate(TSFactory tf)
			{
				foreach (BusinessObject timeSheet in tf.GetBusinessObjects(job))
				{
					Form form = RecordDialogController.GetVisibleDialog(timeSheet);
					if (form != null)
					{
						dialogs.Add(form);
					}
				}
			});

			return dialogs;
		}

		/// <summary>
		/// Record dialogs close first, then child register dialogs, then the register dialogs of
		/// all factories, with each list fetched just before its pass. Off the GUI thread the call
		/// is queued and returns before any dialog closes.
		/// </summary>
		public static void CloseAllTimesheetDialogs(Job job)
		{
			if (GuiThreadInvoker.InvokeRequired)
			{
				GuiThreadInvoker.BeginInvoke(new JobEventHandler(CloseAllTimesheetDialogs), job);
			}
			else
			{
				foreach (Form form in GetOpenRecordDialogs(job, false))
				{
					RecordDialogController.CloseVisibleDialog(form);
				}

				foreach (Form form in GetOpenRegisterDialogs(job, true))
				{
					form.Close();
				}

				foreach (Form form in GetOpenRegisterDialogs(job, false))
				{
					form.Close();
				}
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Removed from the stack before Restore so the static properties already see the previous
		/// context. If Restore is queued to another thread, the fields below are left for it to
		/// use.
		/// </summary>
		public void Dispose()
		{
			lock (mLock)
			{
				mContexts.Remove(this);
			}
			this.Restore();
			if (!GuiThreadInvoker.InvokeRequired)
			{
				this.mRecordTimesheetUids = null;
				this.mFilterInfo = null;
				this.mViewFilter = null;
				this.mJob = null;
			}
		}

		#endregion

		/// <summary>
		/// Guards mContexts; every member that reads or changes the stack takes this lock.
		/// </summary>
		private static object mLock = new object();

		/// <summary>
		/// Contexts in creation order, with the last entry as the current one. Dispose removes a
		/// context wherever it sits, so disposing out of order leaves the others in place.
		/// </summary>
		private static List<TimesheetWarehouseContext> mContexts = new List<TimesheetWarehouseContext>();

		private bool mAreDetailsLoaded;

		private TimesheetFilterInfo mFilterInfo;

		private FilterComposite mViewFilter;

		private Job mJob;

		/// <summary>
		/// Set by the constructor's markAsChanged or by the static WasChanged setter. Restore acts
		/// only when it is true, and then clears it.
		/// </summary>
		private bool mWasChanged;

		private Guid[] mRecordTimesheetUids;
		
	}

	#endregion
}
