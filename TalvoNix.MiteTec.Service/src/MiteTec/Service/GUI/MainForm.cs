/*
 * Provides a hidden, borderless form of zero size whose load step initializes the application,
 * checks that BidMaster loaded and starts DataProviderServer. It also serves as the IMainDialog,
 * reporting no open job and no currency.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using TalvoNix.UserInterface;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.MiteTec.SimpleServer;
using TalvoNix.AppInitializationServices;

namespace TalvoNix.MiteTec.Service.GUI
{
    public class MainForm : Form, IMainDialog
    {
        public MainForm()
		{
			this.InitializeComponent();

            this.ShowInTaskbar = false;
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Size = new Size(0, 0);
            this.StartPosition = FormStartPosition.Manual;
            // Placed far off screen with zero size and no taskbar entry, so the form can run a
            // message loop without being seen.
            this.Location = new Point(-5000, -5000);

            GuiThreadInvoker.Initialize(this);

            // Set on DataAccessManager, so it applies to every later invalid-value message in this
            // process.
            DataAccessManager.InvalidColumnValueError = "The value '{0}' is invalid.  Please enter a valid {1}.";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            ApplicationInitializer.Initialize(this);

            // If BidMaster did not load, the exception is thrown before
            // DataProviderServer.Instance.Start, so the server is not started.
            if (!BidMaster.Instance.IsLoaded)
            {
                throw new ApplicationException("Failed to load BidMaster.");
            }

            DataProviderServer.Instance.Start();
        }

        #region IMainDialog Members

        /// <summary>
        /// The IMainDialog members report nothing open: the currency name and jobs are null, the
        /// setter discards its value, and SaveViaGUI returns false without saving.
        /// </summary>
        public string CurrentDisplayCurrencyName
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public bool SaveViaGUI(bool closeBidBuild)
        {
            return false;
        }

        public Job CheckCurrentOpenJob()
        {
            return null;
        }

        public Job GetCurrentJobOrPrompt()
        {
            return null;
        }

        #endregion

        #region Component Designer generated code

        /// Required designer variable.
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Text = "MainForm";
        }

        #endregion
    }
}
