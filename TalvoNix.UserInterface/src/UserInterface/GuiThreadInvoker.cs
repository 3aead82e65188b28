using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Runs work on the GUI thread, through the main dialogs registered with Initialize. Until a
	/// main dialog with a window handle exists, the GUI is not available.
	/// </summary>
	public static class GuiThreadInvoker
	{
		private static readonly List<Form> sMainDialogs = new List<Form>();
		private static readonly object sLock = new object();

		/// <summary>
		/// Registers a main dialog; it is dropped again when it is disposed.
		/// </summary>
		public static void Initialize(Form mainDialog)
		{
			lock (sLock)
			{
				if (!sMainDialogs.Contains(mainDialog))
					sMainDialogs.Add(mainDialog);
			}
			mainDialog.Disposed += (sender, e) =>
			{
				lock (sLock)
				{
					sMainDialogs.Remove(mainDialog);
				}
			};
		}

		public static Form[] GetMainDialogs()
		{
			lock (sLock)
			{
				return sMainDialogs.ToArray();
			}
		}

		/// <summary>
		/// The main dialog that is active, or else the first one registered; null without one.
		/// </summary>
		public static Form ActiveMainDialog
		{
			get
			{
				Form[] dialogs = GetMainDialogs();
				Form active = Form.ActiveForm;
				foreach (Form dialog in dialogs)
				{
					if (dialog == active || (active != null && active.MdiParent == dialog))
						return dialog;
				}
				return dialogs.Length > 0 ? dialogs[0] : null;
			}
		}

		private static Control InvokeTarget
		{
			get
			{
				foreach (Form dialog in GetMainDialogs())
				{
					if (!dialog.IsDisposed && dialog.IsHandleCreated)
						return dialog;
				}
				return null;
			}
		}

		public static bool IsAvailable
		{
			get { return InvokeTarget != null; }
		}

		public static bool InvokeRequired
		{
			get
			{
				Control target = InvokeTarget;
				return target != null && target.InvokeRequired;
			}
		}

		public static IAsyncResult BeginInvoke(Delegate method, params object[] args)
		{
			return InvokeTarget.BeginInvoke(method, args);
		}

		/// <summary>
		/// Runs the method at once on the GUI thread, or posts it there from another thread.
		/// </summary>
		public static object InvokeOrBeginInvoke(Delegate method, params object[] args)
		{
			if (InvokeRequired)
			{
				BeginInvoke(method, args);
				return null;
			}
			return method.DynamicInvoke(args);
		}

		/// <summary>
		/// Runs the action at once when on the control's thread, else posts it to the control.
		/// </summary>
		public static void AutoBeginInvoke(Control control, Action action)
		{
			if (control.InvokeRequired)
				control.BeginInvoke(action);
			else
				action();
		}
	}
}
