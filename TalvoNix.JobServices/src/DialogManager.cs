using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Opens the record and register windows of the program and keeps track of them. The window
	/// is chosen from the business object (GetRecordDialogType, GetRecordDialogControllerType) or
	/// from the factory (GetRegisterDialogType). Modeless windows are shown as MDI children of the
	/// active main window where there is one; each is remembered with its job, so that the
	/// windows of one job can be found, refreshed and closed together.
	/// </summary>
	public class DialogManager
	{
		/// <summary>
		/// Asks whether the windows may close; a handler sets CanBeClosed to false to refuse.
		/// </summary>
		public delegate void CloseAllDialogsEventHandler(object sender, CloseAllDialogsEventArgs e);

		/// <summary>
		/// A window opened here, with the job and factory it shows.
		/// </summary>
		private class OpenForm
		{
			public Form Form;
			public Job Job;
			public BusinessObjectFactory Factory;
			public bool IsRegister;
			public bool IsCached;
			public bool IsSelectionRegister;
		}

		private static readonly DialogManager mInstance = new DialogManager();

		private readonly List<OpenForm> mOpenForms = new List<OpenForm>();

		/// <summary>
		/// Set while an MS Project schedule window is in use.
		/// </summary>
		public bool mIsProjectScheduleInUse;

		/// <summary>
		/// Raised before the windows of a job (or, with a null job code, all windows) are closed.
		/// </summary>
		public event CloseAllDialogsEventHandler CloseAllDialogs;

		private DialogManager()
		{
			// Every window gets its command manager when it is made.
			HDBaseForm.ActionManagerCreator = form => new ActionManager(form);
		}

		public static DialogManager Instance
		{
			get { return mInstance; }
		}

		/// <summary>
		/// The main window that is active (the MDI parent of the program's windows), or null.
		/// </summary>
		public Form ActiveMdiParent
		{
			get { return GuiThreadInvoker.ActiveMainDialog; }
		}

		#region Record dialogs

		public Form ShowRecordDialog(Job job, IList businessObjects)
		{
			return ShowRecordDialog(job, null, businessObjects, null, false, false, false, null, null);
		}

		public Form ShowRecordDialog(Job job, IList businessObjects, bool isNew, bool modal)
		{
			return ShowRecordDialog(job, null, businessObjects, null, isNew, modal, false, null, null);
		}

		public Form ShowRecordDialog(Job job, IList businessObjects, INavigator navigator, bool isNew, bool modal)
		{
			return ShowRecordDialog(job, null, businessObjects, navigator, isNew, modal, false, null, null);
		}

		public Form ShowRecordDialog(Job job, IList businessObjects, INavigator navigator, bool isNew, bool modal, bool returnNullIfCancelled)
		{
			return ShowRecordDialog(job, null, businessObjects, navigator, isNew, modal, returnNullIfCancelled, null, null);
		}

		/// <summary>
		/// Shows the record dialog of the business objects and returns it.
		/// </summary>
		/// <param name="job">The job the objects belong to.</param>
		/// <param name="dialogType">The dialog to show; null takes the first object's GetRecordDialogType().</param>
		/// <param name="businessObjects">The objects to edit (several at once are edited together).</param>
		/// <param name="navigator">Steps the dialog to the previous/next record of a register, or null.</param>
		/// <param name="isNew">True when the objects were just created and are not committed yet.</param>
		/// <param name="modal">True to show the dialog modally; the call returns when it is closed.</param>
		/// <param name="returnNullIfCancelled">For a modal dialog: return null unless it closed with OK.</param>
		/// <param name="controllerArguments">Extra constructor arguments of the record dialog controller; null takes the object's own.</param>
		/// <param name="recordSetup">Called with the dialog once its objects are set and it is bound.</param>
		/// <returns>The dialog, or null when there is nothing to show.</returns>
		public Form ShowRecordDialog(Job job, Type dialogType, IList businessObjects, INavigator navigator, bool isNew, bool modal,
			bool returnNullIfCancelled, object[] controllerArguments, Action<IRecordDialog> recordSetup)
		{
			if (businessObjects == null || businessObjects.Count == 0)
			{
				return null;
			}

			// The controller sorts the list it is given in place, as its callers expect.
			ArrayList objects = businessObjects as ArrayList ?? new ArrayList(businessObjects);
			BusinessObject first = (BusinessObject)objects[0];

			if (dialogType == null)
			{
				dialogType = first.GetRecordDialogType();
			}
			if (dialogType == null)
			{
				return null;
			}

			// A modeless dialog already showing these objects is brought forward instead.
			if (!modal && !isNew)
			{
				Form visibleDialog = RecordDialogController.GetVisibleDialog(objects);
				if (visibleDialog != null && !visibleDialog.IsDisposed)
				{
					ActivateForm(visibleDialog);
					return visibleDialog;
				}
			}

			Form dialog = (Form)Activator.CreateInstance(dialogType);

			RecordDialogController controller = CreateRecordDialogController(job, dialog, first, controllerArguments);
			controller.Navigator = navigator;

			// The objects are set before the dialog's Init, as the controller's own navigation
			// does: a dialog's Init reads them.
			controller.SetBusinessObjects(objects, isNew);

			IRecordDialog recordDialog = dialog as IRecordDialog;
			if (recordDialog != null)
			{
				recordDialog.Init(controller);
			}
			recordSetup?.Invoke(recordDialog);
			// The menus are built once Init has added the record's consumers, as for a register.
			(dialog as HDBaseForm)?.ActionManager?.CreateInterface();

			// The controls that Init bound after the objects were set are filled now; the
			// controller's navigation finds them bound already.
			controller.UpdateControls(first.Factory.IsCurrencyAware);

			if (modal)
			{
				OpenForm entry = Remember(dialog, job, first.Factory);
				try
				{
					dialog.ShowDialog(ActiveMdiParent);
				}
				finally
				{
					Forget(entry);
				}
				if (returnNullIfCancelled && dialog.DialogResult != DialogResult.OK)
				{
					return null;
				}
			}
			else
			{
				Remember(dialog, job, first.Factory);
				ShowModeless(dialog);
			}
			return dialog;
		}

		/// <summary>
		/// Makes the object's record dialog controller (a RecordDialogController or the subclass
		/// the object names), passing (job, dialog, factory, object type) and then the extra
		/// arguments.
		/// </summary>
		private static RecordDialogController CreateRecordDialogController(Job job, Form dialog, BusinessObject first, object[] controllerArguments)
		{
			Type controllerType = first.GetRecordDialogControllerType() ?? typeof(RecordDialogController);
			object[] extraArguments = controllerArguments ?? first.GetRecordDialogControllerArguments() ?? new object[0];

			object[] arguments = new object[4 + extraArguments.Length];
			arguments[0] = job;
			arguments[1] = dialog;
			arguments[2] = first.Factory;
			arguments[3] = first.GetType();
			Array.Copy(extraArguments, 0, arguments, 4, extraArguments.Length);

			return (RecordDialogController)Activator.CreateInstance(controllerType, arguments);
		}

		/// <summary>
		/// Closes a modeless dialog opened here and forgets it. The form is disposed rather than
		/// closed, because this is called from the dialog's own closing handling.
		/// </summary>
		public void CloseDialog(Job job, Form dialog)
		{
			if (dialog == null)
			{
				return;
			}

			Forget(FindEntry(dialog));

			if (dialog.IsDisposed)
			{
				return;
			}

			dialog.Hide();
			if (dialog.IsHandleCreated)
			{
				// Disposal waits until the closing event that led here has returned.
				dialog.BeginInvoke(new MethodInvoker(dialog.Dispose));
			}
			else
			{
				dialog.Dispose();
			}
		}

		#endregion

		#region Register dialogs

		/// <summary>
		/// Shows the register of the factory for the job (an open one is brought forward).
		/// </summary>
		public Form ShowRegisterDialog(Job job, BusinessObjectFactory factory)
		{
			Form register = GetRegisterDialog(job, factory);
			if (register != null)
			{
				ActivateForm(register);
				return register;
			}

			Type registerType = factory.GetRegisterDialogType();
			if (registerType == null)
			{
				return null;
			}

			register = (Form)Activator.CreateInstance(registerType);
			IRegisterDialog registerDialog = register as IRegisterDialog;
			if (registerDialog != null)
			{
				registerDialog.Init(job, factory);
			}
			// The menus are built once Init has added the register's consumers.
			(register as HDBaseForm)?.ActionManager?.CreateInterface();

			Remember(register, job, factory).IsRegister = true;
			ShowModeless(register);
			return register;
		}

		/// <summary>
		/// The open register of the factory for the job, or null.
		/// </summary>
		public Form GetRegisterDialog(Job job, BusinessObjectFactory factory)
		{
			foreach (OpenForm entry in mOpenForms.ToArray())
			{
				if (entry.IsRegister && entry.Job == job && entry.Factory == factory && !entry.Form.IsDisposed)
				{
					return entry.Form;
				}
			}
			return null;
		}

		public SelectionRegister ShowSelectionRegisterDialog(Job job, BusinessObjectFactory factory, bool allowMultiSelect, Form parent)
		{
			return ShowSelectionRegisterDialog(job, factory, allowMultiSelect, parent, null);
		}

		/// <summary>
		/// Shows the register of the factory modally to pick one row (or several) and returns it;
		/// the caller reads Cancelled and SelectedRows. The factory may narrow the filter
		/// (ModifySelectionRegisterFilter); where it allows (CanCacheSelectionRegister) the
		/// register is kept for the next pick of the same job.
		/// </summary>
		public SelectionRegister ShowSelectionRegisterDialog(Job job, BusinessObjectFactory factory, bool allowMultiSelect, Form parent, Filter filter)
		{
			Type registerType = factory.GetRegisterDialogType();
			if (registerType == null)
			{
				return null;
			}

			filter = factory.ModifySelectionRegisterFilter(job, filter);

			SelectionRegister register = null;
			OpenForm cached = mOpenForms.FirstOrDefault(x => x.IsCached && x.Job == job && x.Factory == factory
				&& !x.Form.IsDisposed && !x.Form.Visible);
			if (cached != null)
			{
				register = (SelectionRegister)cached.Form;
			}
			else
			{
				register = (SelectionRegister)Activator.CreateInstance(registerType);
				IRegisterDialog registerDialog = register as IRegisterDialog;
				if (registerDialog != null)
				{
					registerDialog.Init(job, factory);
				}
				cached = Remember(register, job, factory);
				cached.IsSelectionRegister = true;
				cached.IsCached = factory.CanCacheSelectionRegister;
			}

			register.ActivateSelectionMode(allowMultiSelect, filter);
			register.DialogResult = DialogResult.None;
			register.ShowDialog(parent ?? ActiveMdiParent);

			if (!cached.IsCached)
			{
				Forget(cached);
			}
			return register;
		}

		#endregion

		#region Other forms

		/// <summary>
		/// Shows a window of the given type for the job, keeping it: an open one of that type and
		/// job is brought forward instead of making another.
		/// </summary>
		public Form ShowFormAndCache(Job job, Type formType, bool modal)
		{
			OpenForm entry = mOpenForms.FirstOrDefault(x => x.Job == job && x.Form.GetType() == formType && !x.Form.IsDisposed);
			Form form;
			if (entry != null)
			{
				form = entry.Form;
			}
			else
			{
				form = (Form)Activator.CreateInstance(formType);
				entry = Remember(form, job, null);
				// A new window builds its menus, as a register's and a record's are built.
				(form as HDBaseForm)?.ActionManager?.CreateInterface();
			}

			if (modal)
			{
				if (!form.Visible)
				{
					form.ShowDialog(ActiveMdiParent);
				}
			}
			else if (form.Visible)
			{
				ActivateForm(form);
			}
			else
			{
				ShowModeless(form);
			}
			return form;
		}

		/// <summary>
		/// The job shown by a window opened here, or null.
		/// </summary>
		public Job GetFormUIJob(Form form)
		{
			if (form == null)
			{
				return null;
			}
			OpenForm entry = FindEntry(form);
			return entry != null ? entry.Job : null;
		}

		/// <summary>
		/// The windows showing the job with the given code; with includeMainDialogs, also the
		/// main windows that hold them.
		/// </summary>
		public Form[] GetJobForms(string jobCode, bool includeMainDialogs)
		{
			List<Form> forms = new List<Form>();
			foreach (OpenForm entry in mOpenForms.ToArray())
			{
				if (entry.Job != null && entry.Job.Code == jobCode && !entry.Form.IsDisposed)
				{
					forms.Add(entry.Form);
					Form mainDialog = entry.Form.MdiParent;
					if (includeMainDialogs && mainDialog != null && !forms.Contains(mainDialog))
					{
						forms.Add(mainDialog);
					}
				}
			}
			return forms.ToArray();
		}

		/// <summary>
		/// The main window that holds the windows of the job, else the active main window.
		/// </summary>
		public Form GetMainDialog(Job job)
		{
			Form[] mainDialogs = GuiThreadInvoker.GetMainDialogs();
			foreach (OpenForm entry in mOpenForms.ToArray())
			{
				if (entry.Job == job && entry.Form.MdiParent != null && Array.IndexOf(mainDialogs, entry.Form.MdiParent) >= 0)
				{
					return entry.Form.MdiParent;
				}
			}
			return ActiveMdiParent;
		}

		/// <summary>
		/// The jobs that have windows open in the main windows.
		/// </summary>
		public Job[] GetMainDialogJobs()
		{
			Form[] mainDialogs = GuiThreadInvoker.GetMainDialogs();
			List<Job> jobs = new List<Job>();
			foreach (OpenForm entry in mOpenForms.ToArray())
			{
				if (entry.Job != null && !jobs.Contains(entry.Job) && !entry.Form.IsDisposed
					&& (entry.Form.MdiParent == null || Array.IndexOf(mainDialogs, entry.Form.MdiParent) >= 0))
				{
					jobs.Add(entry.Job);
				}
			}
			return jobs.ToArray();
		}

		/// <summary>
		/// Redraws the main windows and brings their commands up to date. May be called from any
		/// thread.
		/// </summary>
		public void RefreshMainMdiWindow()
		{
			if (GuiThreadInvoker.InvokeRequired)
			{
				GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshMainMdiWindow));
				return;
			}

			foreach (Form mainDialog in GuiThreadInvoker.GetMainDialogs())
			{
				if (mainDialog.IsDisposed)
				{
					continue;
				}
				HDBaseForm baseForm = mainDialog as HDBaseForm;
				if (baseForm != null && baseForm.ActionManager != null)
				{
					baseForm.ActionManager.UpdateActionAvailability();
				}
				mainDialog.Refresh();
			}
		}

		/// <summary>
		/// Ends editing in the grids of every open window; false when a grid kept its editor open
		/// because the value entered is not valid.
		/// </summary>
		public bool RecurseCloseEditors()
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
			{
				HDBaseForm baseForm = form as HDBaseForm;
				if (baseForm != null && !baseForm.IsDisposed && !baseForm.RecurseCloseEditors())
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Closes the windows of the job (all windows with a null job). The CloseAllDialogs
		/// handlers are asked first; false when one of them, or one of the windows, refused.
		/// </summary>
		public bool CloseAllForms(Job job)
		{
			CloseAllDialogsEventArgs args = job == null ? new CloseAllDialogsEventArgs() : new CloseAllDialogsEventArgs(job.Code, false);
			CloseAllDialogs?.Invoke(this, args);
			if (!args.CanBeClosed)
			{
				return false;
			}

			foreach (OpenForm entry in mOpenForms.ToArray())
			{
				if (job != null && entry.Job != job)
				{
					continue;
				}
				if (entry.Form.IsDisposed)
				{
					Forget(entry);
					continue;
				}
				if (entry.IsCached && !entry.Form.Visible)
				{
					Forget(entry);
					entry.Form.Dispose();
					continue;
				}
				entry.Form.Close();
				if (!entry.Form.IsDisposed && entry.Form.Visible)
				{
					// The window refused (e.g. its changes were not confirmed).
					return false;
				}
			}
			return true;
		}

		#endregion

		#region Tracking

		private OpenForm FindEntry(Form form)
		{
			return mOpenForms.FirstOrDefault(x => x.Form == form);
		}

		private OpenForm Remember(Form form, Job job, BusinessObjectFactory factory)
		{
			OpenForm entry = new OpenForm { Form = form, Job = job, Factory = factory };
			mOpenForms.Add(entry);
			form.FormClosed += (sender, e) =>
			{
				if (!entry.IsCached)
				{
					Forget(entry);
				}
			};
			form.Disposed += (sender, e) => Forget(entry);
			return entry;
		}

		private void Forget(OpenForm entry)
		{
			if (entry != null)
			{
				mOpenForms.Remove(entry);
			}
		}

		/// <summary>
		/// Shows a modeless window inside the active main window when that is an MDI container.
		/// </summary>
		private void ShowModeless(Form form)
		{
			Form mdiParent = ActiveMdiParent;
			if (mdiParent != null && mdiParent.IsMdiContainer && !mdiParent.IsDisposed && form.MdiParent == null)
			{
				form.MdiParent = mdiParent;
			}
			form.Show();
			form.Activate();
		}

		private static void ActivateForm(Form form)
		{
			if (form.WindowState == FormWindowState.Minimized)
			{
				form.WindowState = FormWindowState.Normal;
			}
			if (!form.Visible)
			{
				form.Show();
			}
			form.Activate();
		}

		#endregion
	}
}
