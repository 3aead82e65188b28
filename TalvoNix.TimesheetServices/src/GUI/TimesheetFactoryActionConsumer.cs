/*
 * Decides which timesheet actions are visible and enabled, and carries out the publish, status
 * change, revision, approve-and-publish, new-from-assignments and print actions. When an action
 * comes from a TimesheetRecordDialog, the dialog's controller supplies the timesheets, replacing
 * the selection the event args carried. The status, revision, approve-and-publish and print
 * handlers close the dialog's grid editors before they act. Status changes, revisions and
 * approve-and-publish are passed to BusinessObjectFactory.RequestWork under the job of the first
 * selected timesheet.
 */
using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.ResourceServices;
using DevExpress.XtraEditors;

using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.TimesheetServices.GUI {
	//------------------------------------------------------------------------------
	// TimesheetFactoryActionConsumer
	//------------------------------------------------------------------------------
	public class TimesheetFactoryActionConsumer : BusinessObjectFactoryActionConsumer {
		public TimesheetFactoryActionConsumer(TimesheetFactory factory) : base(factory) {}

		/// <summary>
		/// Writes the dialog controller's business objects into e.SelectedObjects. Later checks and
		/// handlers then work on the timesheets held by the dialog, not on what the args brought
		/// in.
		/// </summary>
		private void PreProcessSharedActionEventArgs(BusinessObjectActionEventArgs e) {
			if (e.ParentForm is TimesheetRecordDialog) {
				e.SelectedObjects = ((TimesheetRecordDialog)e.ParentForm).mRecordDialogController.GetBusinessObjects();
			}
		}

		/// <summary>
		/// Inside a TimesheetRecordDialog, SetStatus*, PublishNow, ApproveAndPublish and
		/// CreateRevision are forced visible even when the base says no. Everywhere else the base
		/// decision stands unchanged.
		/// </summary>
		public override bool IsActionVisible(Action action, ActionEventArgs e) {
			bool ret = base.IsActionVisible(action, e);
			BusinessObjectActionEventArgs eBOA = (BusinessObjectActionEventArgs)e;
			if (eBOA.ParentForm is TimesheetRecordDialog) {
				if (eBOA.Action.Identifier.StartsWith("SetStatus") ||
				 eBOA.Action.Identifier == "PublishNow" || 
				 eBOA.Action.Identifier == "ApproveAndPublish" ||
				 eBOA.Action.Identifier == "CreateRevision") {
					ret = true;
				}
			}
			return ret;
		}

		/// <summary>
		/// This can only narrow the base result: an action the base disables is never turned back
		/// on. PreProcessSharedActionEventArgs runs before the checks below.
		/// </summary>
		public override bool IsActionEnabled(Action action, ActionEventArgs e) {
			bool ret = base.IsActionEnabled(action, e);
			if (ret) {
				BusinessObjectActionEventArgs eBOA = (BusinessObjectActionEventArgs)e;
				PreProcessSharedActionEventArgs(eBOA);
				if (!(eBOA.ParentForm is TimesheetRecordDialog)) {
					// Outside the record dialog, while any record is open, editing (delete, cut,
					// paste), revision, status and every publish action are disabled.
					if (eBOA.IsAnyRecordOpen) {
						if (eBOA.Action.Identifier == "EditDelete" || eBOA.Action.Identifier == "EditCut" || 
						 eBOA.Action.Identifier == "EditPaste" || e.Action.Identifier == "CreateRevision" || e.Action.Identifier.StartsWith("SetStatus") ||
						 e.Action.Identifier == "ApproveAndPublish" || e.Action.Identifier == "PublishNow" || e.Action.Identifier.StartsWith("DataPublish")) {
							ret = false;
						}
					}
				}
				// CreateRevision needs exactly one selected object, so two selected objects
				// disable it. The status and publish actions only need at least one.
				if (e.Action.Identifier == "CreateRevision") {
					if (eBOA.SelectedObjectCount != 1) {
						ret = false;
					}
				}
				else if (e.Action.Identifier.StartsWith("SetStatus") || e.Action.Identifier == "PublishNow" || e.Action.Identifier == "ApproveAndPublish") {
					if (eBOA.SelectedObjectCount == 0) {
						ret = false;
					}
				}
			}

			return ret;
		}

		protected override void HandleActionPaste(object sender, BusinessObjectActionEventArgs e) {
			base.HandleActionPaste(sender, e);
			((TimesheetFactory)mFactory).Save(e.Job, false, true);	//	save empty created timesheets pasted from clipboard
		}

		/// <summary>
		/// PublishNow inside a record dialog is handed to the dialog. Otherwise the three
		/// selection-based identifiers publish the selected objects, and the rest publish every
		/// timesheet of e.Job.
		/// </summary>
		private void HandlePublish(object sender, BusinessObjectActionEventArgs e) {
			string identifier = e.Action.Identifier;

			if (identifier == "PublishNow" && e.ParentForm is TimesheetRecordDialog) {
				((TimesheetRecordDialog)e.ParentForm).PublishTimesheets();
			}
			else {
				ArrayList tsList = (identifier == "DataPublishAllSelected" || identifier == "DataPublishSelected" || identifier == "PublishNow") ? e.Controller.GetSelectedBusinessObjects() :
					TimesheetFactory.GetFactory().GetBusinessObjects(e.Job);
				// The three flags come from the identifier. For example, "DataPublishSelected"
				// passes (false, true, false) and "DataPublishAllApproved" passes (true, false,
				// false).
				TimesheetFactory.GetFactory().PublishTimesheets(e.Job, tsList, (identifier == "DataPublishAllApproved" || identifier == "DataPublishApproved"),
					identifier == "DataPublishApproved" || identifier == "DataPublishSelected", identifier == "DataPublishAllFlagged");
			}
		}

		private void HandleRetreiveHistoricTimesheets(object sender, BusinessObjectActionEventArgs e) {
		}

		/// <summary>
		/// The action's suffix picks the status: Submit, Approve or Reject. Any other suffix leaves
		/// status null, and nothing happens.
		/// </summary>
		private void HandleSetStatus(object sender, BusinessObjectActionEventArgs e) {
			PreProcessSharedActionEventArgs(e);
			ArrayList objs = new ArrayList();
			if (e.SelectedObjects != null)
				objs.AddRange(e.SelectedObjects);
			if (objs.Count > 0) {
				// The whole selection is requested under the first timesheet's job.
				Job job = ((Timesheet)objs[0]).JobAttachedTo;
				string action = e.Action.Identifier;
				TimesheetStatus status = null;
				if (action.EndsWith("Submit")) {
					status = TimesheetStatusFactory.GetFactory().GetSubmittedTimesheetStatus(job);
				}
				else if (action.EndsWith("Approve")) {
					status = TimesheetStatusFactory.GetFactory().GetApprovedTimesheetStatus(job);
				}
				else if (action.EndsWith("Reject")) {
					status = TimesheetStatusFactory.GetFactory().GetRejectedTimesheetStatus(job);
				}
				if (status != null) {
					bool bOkToProcessStatusChange = true;
					if (e.ParentForm is TimesheetRecordDialog) {
						((TimesheetRecordDialog)e.ParentForm).CloseGridEditors();
					}
					// Approving a single timesheet skips the confirmation dialog. Here only a
					// Cancel result stops the change; any other result goes ahead.
					if (action.EndsWith("Approve") && objs.Count > 1) {
						using (ApproveTimesheetsDialog dlg = new ApproveTimesheetsDialog(objs)) {
							if (dlg.ShowDialog((IWin32Window)e.ParentForm) == DialogResult.Cancel) {
								bOkToProcessStatusChange = false;	// user opted to cancel dialog
							}
						}
					}

					if (bOkToProcessStatusChange) {
						BusinessObjectFactory.RequestWork(new Job[] {job}, TimesheetFactory.GetFactory(), "ChangeStatus", true, true, new Object[] {status, objs});
					}
				}
			}
		}

		/// <summary>
		/// Returns the new revision, or null when the selection is not exactly one timesheet or the
		/// work returns nothing. Inside a record dialog, the revision replaces the dialog's
		/// objects.
		/// </summary>
		private Timesheet HandleCreateRevision(object sender, BusinessObjectActionEventArgs e) {
			PreProcessSharedActionEventArgs(e);
			Timesheet revTimesheet = null;

			if (e.SelectedObjects != null && e.SelectedObjects.Count == 1) {
				Timesheet timesheet = (Timesheet)e.SelectedObjects[0];
				if (e.ParentForm is TimesheetRecordDialog) {
					((TimesheetRecordDialog)e.ParentForm).CloseGridEditors();
				}
				revTimesheet = (Timesheet)BusinessObjectFactory.RequestWork(new Job[] {timesheet.JobAttachedTo}, TimesheetFactory.GetFactory(), "CreateRevision", true, true, new Object[] {timesheet});
				if (revTimesheet != null && e.ParentForm is TimesheetRecordDialog) {
					((TimesheetRecordDialog)e.ParentForm).mRecordDialogController.SetBusinessObjects(new ArrayList(new BusinessObject[] {revTimesheet}), true);
				}
			}
			return revTimesheet;
		}

		private void HandleApproveAndPublish(object sender, BusinessObjectActionEventArgs e) {
			PreProcessSharedActionEventArgs(e);
			ArrayList objs = new ArrayList();
			if (e.SelectedObjects != null)
				objs.AddRange(e.SelectedObjects);
			if (objs.Count > 0) {
				Job job = ((Timesheet)objs[0]).JobAttachedTo;
				bool bOkToProcessStatusChange = true;
				if (e.ParentForm is TimesheetRecordDialog) {
					((TimesheetRecordDialog)e.ParentForm).CloseGridEditors();
				}
				// Unlike HandleSetStatus, any dialog result other than OK stops the request here.
				if (objs.Count > 1) {
					using (ApproveTimesheetsDialog dlg = new ApproveTimesheetsDialog(objs)) {
						if (dlg.ShowDialog((IWin32Window)e.ParentForm) != DialogResult.OK) {
							bOkToProcessStatusChange = false;	// user opted to cancel dialog
							// user didn't really want to publish if they are not approving anything
						}
					}
				}

				if (bOkToProcessStatusChange) {
					BusinessObjectFactory.RequestWork(new Job[] {job}, TimesheetFactory.GetFactory(), "ApproveAndPublishTimesheets", true, true, new Object[] {job, objs});
				}
			}
		}

		/// <summary>
		/// Ignores the event args. With Today set, both range ends become the current moment;
		/// otherwise the dialog's range is used.
		/// </summary>
		public void HandleNewFromAssignments(object sender, BusinessObjectActionEventArgs e) {
			using (NewTimesheetDialog dlg = new NewTimesheetDialog(JobFactory.LibraryJob)) {
				if (dlg.ShowDialog() == DialogResult.OK) {
					DateTime now = DateTime.Now;
					DateTime start = (dlg.Today) ? now : dlg.RangeStart;
					DateTime end = (dlg.Today) ? now : dlg.RangeEnd;
					AssignmentUtil.CreateFromAssignments(start, end, dlg.SelectedEmployees, dlg.EachDay, dlg.PopulateForeman);
				}
			}
		}

		/// <summary>
		/// Prints nothing when no objects are selected. The report gets the dialog's objects when
		/// the action comes from a record dialog.
		/// </summary>
		public void HandlePrint(object sender, BusinessObjectActionEventArgs e) {
			PreProcessSharedActionEventArgs(e);
			if (e.SelectedObjectCount > 0) {
				if (e.ParentForm is TimesheetRecordDialog) {
					((TimesheetRecordDialog)e.ParentForm).CloseGridEditors();
				}

				TimesheetRecordDialog.GenerateTimesheetRecordReport(e.SelectedObjects, (IMainDialog)e.GetMainDialog());
			}
		}
	}
}
