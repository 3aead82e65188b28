/*
 * Shows a dialog listing server jobs, one row per request, which closes once no row is still
 * running. Callers add rows with AddStatus, change their text or icon with UpdateStatus and
 * SetFinishingIcon, and finish them through HideStatus, which hands off to HideStatusInternal. A
 * timer, plus one extra run each time the form becomes visible, pings every client that an
 * unfinished row depends on. A failed ping marks that client's rows as errors and shows one error
 * message. Subclasses can turn on status icons and replace the ping and the message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TalvoNix.CommonStrings;
using TalvoNix.UserInterface;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace TalvoNix.JobServices.GUI
{
    public class ServerOperationStatusDialog : Form
    {
        private AnimatedPictureBox animatedPicture;
	    private System.ComponentModel.Container components = null;
	    protected System.Windows.Forms.ListView lvwStatus;
		protected System.Windows.Forms.ColumnHeader colStatus;
		protected System.Windows.Forms.ColumnHeader colDescription;
		protected System.Windows.Forms.ColumnHeader colJobCode;

        /// <summary>
        /// Milliseconds between ping rounds, so 10000 gives one round every 10 seconds.
        /// </summary>
        private const int PingFrequency = 10000;
        private Timer mTimer;

        protected ServerOperationStatusDialog()
        {
            InitializeComponent();
            // The 25-pixel icon column goes in at index 0, which moves the status text to sub-item
            // 1; StatusInfoListViewItem uses the same flag to find its status cell.
            if (ShowStatusIcons)
            {
                lvwStatus.Columns.Insert(0, string.Empty, 25);
                AssignListViewImages();
            }
			Icon = Utility.GetAppIcon();
            mTimer = new Timer();
            mTimer.Interval = PingFrequency;
            mTimer.Tick += HandleTimerTick;
            mTimer.Start();
        }

        protected virtual bool ShowStatusIcons
        {
            get { return false; }
        }

		private void AssignListViewImages()
        {
            var syncWorking = ImageUtility.GetBitmapImage("SyncWorking.png", true);
            var syncFinishing = ImageUtility.GetBitmapImage("SyncFinishing.png", true);
            var syncComplete = ImageUtility.GetBitmapImage("SyncComplete.png", true);
            var syncError = ImageUtility.GetBitmapImage("SyncError.png", true);

            // If any bitmap is missing, no image list is set and rows show no icons. The order of
            // the adds gives indexes 0 working, 1 finishing, 2 complete and 3 error, which the
            // rows' ImageIndex values rely on.
            if (syncWorking == null || syncFinishing == null || syncComplete == null || syncError == null) return;

            var imageList = new ImageList();
            imageList.Images.Add(syncWorking);
            imageList.Images.Add(syncFinishing);
            imageList.Images.Add(syncComplete);
            imageList.Images.Add(syncError);

            lvwStatus.SmallImageList = imageList;
        }

		protected override CreateParams CreateParams
		{
			get
			{
    			var result = base.CreateParams;
				result.ClassStyle = result.ClassStyle | 0x200;
				return result;
			}
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// Activation and the first ping are queued with BeginInvoke, so they run after the
			// visibility change is handled rather than ten seconds later on the timer.
			if (!IsDisposed && Visible)
				BeginInvoke(new MethodInvoker(this.PostVisibleChanged));
		}

		private void PostVisibleChanged()
		{
			if (!IsDisposed)
			{
				Activate();
				HandleTimerTick(null, null);
			}
		}

		public bool IsVisible
		{
			get { return !IsDisposed && Visible; }
		}

		/// <summary>
		/// At most one completed row with the same job code is removed, so a rerun replaces its
		/// finished row. A row with that code that is still running is kept, and the list then
		/// holds both.
		/// </summary>
		public void AddStatus(StatusInfo info)
		{
			foreach (StatusInfoListViewItem item in lvwStatus.Items)
			{
				if (item.JobCode == info.JobCode  &&
					item.IsCompleted)
				{
					lvwStatus.Items.Remove(item);
					break;
				}
			}

			lvwStatus.Items.Add(new StatusInfoListViewItem(info, ShowStatusIcons));
			WindowState = FormWindowState.Normal;
			Activate();
		}

		public void UpdateStatus(Guid requestUid, string currentStatus)
		{
			// An unknown request id is ignored.
			var infoItem = GetStatusInfoListViewItem(requestUid);
			if (infoItem != null)
			{
				infoItem.StatusText = currentStatus;
			}
		}

        public void SetFinishingIcon(Guid requestUid)
        {
            var infoItem = GetStatusInfoListViewItem(requestUid);
            if (infoItem == null) return;

            infoItem.SetFinishingIcon();
        }

		private StatusInfoListViewItem GetStatusInfoListViewItem(Guid requestUid)
		{
			// If several rows share a request id, only the first is returned.
			return lvwStatus.Items.OfType<StatusInfoListViewItem>().Where(x => x.RequestUID == requestUid).FirstOrDefault();
		}

		public void HideStatus()
		{
			// Guid.Empty skips the row loop, so allComplete stays true and the dialog closes even
			// while rows are still running.
			HideStatus(Guid.Empty, false);
		}

		public void HideStatus(Guid requestUid, bool isErrorShown)
		{
			// The arguments are packed in the order of HideStatusEventHandler: requestUid, then
			// isErrorShown.
			GuiThreadInvoker.InvokeOrBeginInvoke(new HideStatusEventHandler(this.HideStatusInternal), new object[] {requestUid, isErrorShown});
		}

		private void HideStatusInternal(Guid requestUid, bool isErrorShown)
		{
			if (IsDisposed)
				return;

			bool allComplete = true;

            if (requestUid != Guid.Empty)
            {
                // Example: rows A (done), B (the target) and C (running). B is marked complete, C
                // sets allComplete to false, and the dialog stays open.
                foreach (StatusInfoListViewItem item in new ArrayList(lvwStatus.Items))
                {
                    if (item.RequestUID == requestUid)
                    {
                        item.SetCompleted(isErrorShown);
                    }
                    else if (!item.IsCompleted)
                    {
                        allComplete = false;
                    }
                }
            }

			if (allComplete)
			{
				// Closing also disposes the animation and the timer, so no further pings run.
				Close();
				animatedPicture.Dispose();
				mTimer.Dispose();
			}
		}

        private void HandleTimerTick(object sender, EventArgs e)
        {
            // Only unfinished rows are checked, and an empty dependency id means there is nothing
            // to ping. Distinct pings each client once per tick: rows on clients X, X and Y give
            // two pings.
            var infoItems = lvwStatus.Items.OfType<StatusInfoListViewItem>().Where(x => !x.IsCompleted).Select(x => x.Info).ToArray();
            var pingUids = infoItems.Select(x => x.DependentOnClientUid).Where(x => x != Guid.Empty).Distinct().ToArray();
            bool serverProblem = false;

            foreach (Guid clientUid in pingUids)
            {
                if (!Ping(clientUid))
                {
                    // server is down or not responsive!!
                    serverProblem = true;
                    // The request ids are copied first, because HideStatus can close the dialog
                    // when the last row finishes.
                    foreach (Guid requestUid in infoItems.Where(x => x.DependentOnClientUid == clientUid).Select(x => x.RequestUid).ToArray())
                    {
                        HideStatus(requestUid, true);
                    }
                }
            }

            // Only one message is shown per tick, however many clients failed.
            if (serverProblem)
                ErrorHandler.Instance.ShowError(ServerNotRespondingMessage, null);
        }

        /// <summary>
        /// A true result means the client is still connected. Subclasses can override this to use
        /// another check.
        /// </summary>
        protected virtual bool Ping(Guid clientUid)
        {
            return BusinessObjectFactory.ServerProxy.CheckForConnectedConsumer(clientUid);
        }

        protected virtual string ServerNotRespondingMessage
        {
            get { return UIContent.ErrorServerNotResponding; }
        }

        protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
                mTimer.Dispose();
                if (components != null)
                {
                    components.Dispose();
                }	
			}
			base.Dispose( disposing );
		}

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerOperationStatusDialog));
            this.animatedPicture = new TalvoNix.UserInterface.AnimatedPictureBox();
            this.lvwStatus = new System.Windows.Forms.ListView();
            this.colStatus = new System.Windows.Forms.ColumnHeader();
            this.colJobCode = new System.Windows.Forms.ColumnHeader();
            this.colDescription = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // animatedPicture
            // 
            resources.ApplyResources(this.animatedPicture, "animatedPicture");
            this.animatedPicture.Name = "animatedPicture";
            // 
            // lvwStatus
            // 
            resources.ApplyResources(this.lvwStatus, "lvwStatus");
            this.lvwStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colStatus,
            this.colJobCode,
            this.colDescription});
            this.lvwStatus.FullRowSelect = true;
            this.lvwStatus.Name = "lvwStatus";
            this.lvwStatus.UseCompatibleStateImageBehavior = false;
            this.lvwStatus.View = System.Windows.Forms.View.Details;
            // 
            // colStatus
            // 
            resources.ApplyResources(this.colStatus, "colStatus");
            // 
            // colJobCode
            // 
            resources.ApplyResources(this.colJobCode, "colJobCode");
            // 
            // colDescription
            // 
            resources.ApplyResources(this.colDescription, "colDescription");
            // 
            // ServerOperationStatusDialog
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lvwStatus);
            this.Controls.Add(this.animatedPicture);
            this.MaximizeBox = false;
            this.Name = "StatusDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);

        }

        /// <summary>
        /// With icons, sub-item 0 (the item's own text) sits under the icon column, and the extra
        /// empty sub-item becomes the status cell at index 1. Without icons, the status is sub-item
        /// 0, followed by the job code and the description.
        /// </summary>
        private class StatusInfoListViewItem : ListViewItem
        {
            public StatusInfo Info { get; private set; }
            public bool IsCompleted { get; private set; }
            public Guid RequestUID { get { return Info.RequestUid; } }
            public string JobCode { get { return Info.JobCode; } }

            private bool ShowIcons { get; set; }

            public StatusInfoListViewItem(StatusInfo info, bool showIcons)
            {
                Info = info;
                ShowIcons = showIcons;
                if (ShowIcons) SubItems.Add(string.Empty);
                StatusText = UIContent.StatusMessageUpdating;

                SubItems.Add(info.JobCode);
                SubItems.Add(info.Description);
                // Each new row starts with the working image.
                ImageIndex = 0;
            }

            public string StatusText
            {
                get
                {
                    int index = ShowIcons ? 1 : 0;
                    return SubItems[index].Text;
                }
                set
                {
                    int index = ShowIcons ? 1 : 0;
                    SubItems[index].Text = value;
                }
            }

            public void SetFinishingIcon()
            {
                ImageIndex = 1;
            }

            public void SetCompleted(bool isErrorShown)
            {
                IsCompleted = true;
                StatusText = (isErrorShown ? UIContent.Error : UIContent.StatusMessageFinished);
                // An error shows image 3 and a normal finish shows image 2.
                ImageIndex = (isErrorShown ? 3 : 2);
            }
        }

        /// <summary>
        /// Matches HideStatusInternal so that it can be invoked with an argument array.
        /// </summary>
        private delegate void HideStatusEventHandler(Guid requestUid, bool isErrorShown);
    }
}
