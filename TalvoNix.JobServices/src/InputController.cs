using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Input protection of a job's fields. A field of a record is protected when an InputControl
	/// (table InputControls) names the record and the column; while the job's protection is
	/// enabled (Job.IsProtectionEnabled), a protected field cannot be changed. Turning protection
	/// off or changing its password needs the password (TryToUnlock).
	/// Windows that show records answer InputControlInfoRequested (which records and column a
	/// control edits) and listen to InputStatusChanged (the protection of a control changed).
	/// </summary>
	public class InputController
	{
		public delegate void InputControlEventHandler(InputControlEventArgs e);

		public delegate void InputStatusEventHandler(InputStatusEventArgs e);

		private static readonly InputController mInstance = new InputController();

		private readonly List<Control> mControlees = new List<Control>();

		/// <summary>
		/// Asks the windows which records and column a control edits (and whether protecting it
		/// applies at all: Enabled).
		/// </summary>
		public event InputControlEventHandler InputControlInfoRequested;

		/// <summary>
		/// Raised when the protection of a control's field has changed.
		/// </summary>
		public event InputStatusEventHandler InputStatusChanged;

		private InputController()
		{
		}

		public static InputController Instance
		{
			get { return mInstance; }
		}

		#region Protection state

		/// <summary>
		/// Whether input protection is on for the job with the given code.
		/// </summary>
		public bool IsEnabled(string jobCode)
		{
			Job job = JobFactory.GetFactory().GetJob(jobCode);
			return job != null && job.IsProtectionEnabled;
		}

		/// <summary>
		/// Whether the column of the record is protected and its job's protection is on.
		/// </summary>
		public bool IsInputLocked(BusinessObject businessObject, string columnName)
		{
			if (businessObject == null || businessObject.JobAttachedTo == null || !businessObject.JobAttachedTo.IsProtectionEnabled)
			{
				return false;
			}
			return IsInputLockedIgnoringJobLock(businessObject, columnName);
		}

		/// <summary>
		/// Whether the column is locked in any of the records.
		/// </summary>
		public bool IsInputLocked(IEnumerable businessObjects, string columnName)
		{
			if (businessObjects != null)
			{
				foreach (object businessObject in businessObjects)
				{
					if (IsInputLocked(businessObject as BusinessObject, columnName))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Whether the column of the record is protected, whether or not its job's protection is
		/// on (shown as the protected style).
		/// </summary>
		public bool IsInputLockedIgnoringJobLock(BusinessObject businessObject, string columnName)
		{
			if (businessObject == null || businessObject is InputControl || columnName == null)
			{
				return false;
			}
			return InputControlFactory.GetFactory().GetInputControl(businessObject, columnName) != null;
		}

		/// <summary>
		/// Asks the user for the job's protection password.
		/// </summary>
		/// <param name="job">The protected job.</param>
		/// <param name="password">The password that unlocks.</param>
		/// <param name="prompt">The question asked; null asks for the protection password.</param>
		/// <returns>True when the user entered the password.</returns>
		public bool TryToUnlock(Job job, string password, string prompt)
		{
			if (string.IsNullOrEmpty(password))
			{
				return true;
			}
			if (!GuiThreadInvoker.IsAvailable)
			{
				// Nobody can be asked.
				return false;
			}
			if (GuiThreadInvoker.InvokeRequired)
			{
				// The answer is needed here, so the question waits on the GUI thread.
				return (bool)GuiThreadInvoker.ActiveMainDialog.Invoke(new System.Func<Job, string, string, bool>(TryToUnlock), job, password, prompt);
			}

			string entered;
			if (!AskPassword(prompt ?? UIContent.JobColumnCaptionEstimateProtectionPassword, job == null ? string.Empty : job.ReadableCode, out entered))
			{
				return false;
			}
			if (entered != password)
			{
				ErrorHandler.Instance.ShowError(UIContent.JobFactoryValidatePasswordNotChangeIncorrectPassword);
				return false;
			}
			return true;
		}

		private static bool AskPassword(string prompt, string title, out string password)
		{
			password = null;
			using (InputBox box = new InputBox(prompt, title, null, true))
			{
				if (box.ShowDialog(DialogManager.Instance.ActiveMdiParent) != DialogResult.OK)
				{
					return false;
				}
				password = box.InputText;
				return true;
			}
		}

		#endregion

		#region Controls

		/// <summary>
		/// Protects (or frees) the field that the control edits, in all the records it shows: the
		/// windows are asked which records and column the control edits, the InputControls are
		/// made or removed, and the listeners are told.
		/// </summary>
		/// <returns>False when the control edits no field that can be protected.</returns>
		public bool SetInputLocked(Control control, bool locked)
		{
			InputControlEventArgs e = new InputControlEventArgs();
			e.Reset(control);
			InputControlInfoRequested?.Invoke(e);
			if (!e.Enabled || !e.IsBusinessObjectColumn)
			{
				return false;
			}

			Job job = e.FirstObject.JobAttachedTo;
			foreach (BusinessObject businessObject in e.BusinessObjects)
			{
				InputControl inputControl = InputControlFactory.GetFactory().GetInputControl(businessObject, e.ColumnName);
				if (locked && inputControl == null)
				{
					InputControlFactory.GetFactory().CreateInputControl(job, businessObject, e.ColumnName);
				}
				else if (!locked && inputControl != null)
				{
					inputControl.Delete();
				}
			}

			InputStatusChanged?.Invoke(new InputStatusEventArgs(e));
			return true;
		}

		/// <summary>
		/// Forgets a window that is going away, with its controls.
		/// </summary>
		public void RemoveControlee(Control controlee)
		{
			lock (mControlees)
			{
				mControlees.Remove(controlee);
			}
		}

		#endregion

		/// <summary>
		/// The field protection kept before 2005.2 (BidMaster table ProtectedFields), for the
		/// upgrade that moves it into InputControls.
		/// </summary>
		public static class NonBusinessObjectFieldProtection
		{
			/// <summary>
			/// The identifiers of the protected fields (form, record UID and control path).
			/// </summary>
			public static ArrayList GetProtectedFields()
			{
				ArrayList fieldIdentifiers = new ArrayList();
				using (SqlConnection connection = DataAccessManager.GetBidMasterConnection())
				using (SqlCommand command = DataAccessManager.CreateSqlCommand(
					"SELECT FieldIdentifier FROM " + DataAccessManager.BidMasterTablePrefix + "ProtectedFields", connection))
				using (SqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						fieldIdentifiers.Add(reader.GetString(0));
					}
				}
				return fieldIdentifiers;
			}
		}
	}
}
