using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Tells the user that the connection to the server is lost while the client tries to
	/// reconnect, and lets the user stop trying. The window runs on a thread of its own, so the
	/// reconnecting thread can show, update and hide it.
	/// </summary>
	public class ConnectionStatusForm : Form
	{
		private static readonly object mLockObject = new object();
		private static ConnectionStatusForm mInstance;

		private readonly Label mMessageLabel;
		private volatile bool mIsRetryStopped;

		private ConnectionStatusForm()
		{
			Text = "Server connection lost";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = false;
			MinimizeBox = false;
			TopMost = true;
			ClientSize = new Size(380, 110);

			mMessageLabel = new Label { Location = new Point(12, 12), Size = new Size(356, 50) };
			Button stopButton = new Button { Text = "Stop retrying", Location = new Point(258, 72), Size = new Size(110, 26) };
			stopButton.Click += (sender, e) => { mIsRetryStopped = true; Hide(); };

			Controls.Add(mMessageLabel);
			Controls.Add(stopButton);
			CancelButton = stopButton;
		}

		/// <summary>
		/// Shows (or updates) the window for a connection lost disconnectedMilliseconds ago;
		/// retry turns false once the user has chosen to stop retrying.
		/// </summary>
		public static void ShowStatus(int disconnectedMilliseconds, out bool retry)
		{
			ConnectionStatusForm form;
			lock (mLockObject)
			{
				if (mInstance == null)
				{
					using (ManualResetEvent created = new ManualResetEvent(false))
					{
						Thread thread = new Thread(() =>
						{
							mInstance = new ConnectionStatusForm();
							mInstance.HandleCreated += (sender, e) => created.Set();
							Application.Run(mInstance);
						});
						thread.IsBackground = true;
						thread.Name = "Connection Status Thread";
						thread.SetApartmentState(ApartmentState.STA);
						thread.Start();
						created.WaitOne();
					}
				}

				form = mInstance;
			}

			string message = string.Format("The connection to the server was lost {0} seconds ago. Trying to reconnect...",
				disconnectedMilliseconds / 1000);
			form.BeginInvoke((MethodInvoker)(() => form.mMessageLabel.Text = message));

			retry = !form.mIsRetryStopped;
		}

		/// <summary>
		/// Closes the window if it is shown.
		/// </summary>
		public static void HideStatus()
		{
			ConnectionStatusForm form;
			lock (mLockObject)
			{
				form = mInstance;
				mInstance = null;
			}

			if (form != null && form.IsHandleCreated)
			{
				form.BeginInvoke((MethodInvoker)form.Close);
			}
		}
	}
}
