/*
 * Shows a modal tree of schedule tag choices and returns the one the user picks for a set of jobs.
 * The constructor is private, so PromptForScheduleTagChoice is the only entry point: it fetches
 * the choices, shows the dialog and reads mSelectedTagChoice after OK. The constructor lays out
 * the controls, wires the OK, double-click and focus handlers, and preselects the value the jobs
 * share. The tree is a flat list of ScheduleTagTreeNode rows linked by Id and ParentId. GetParent
 * inserts header rows so that each choice hangs under its group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using TalvoNix;
using TalvoNix.UserInterface;
using UIContent = TalvoNix.UserInterface.UIContent;

namespace TalvoNix.JobServices.GUI
{
    public class ScheduleTagMappingDialog : HDBaseForm
    {
        #region Constants

        private static readonly string NotMappedText = UIContent.ScheduleTagMappingDialogNotMapped;

        /// <summary>
        /// Pixel layout constants used by InitializeComponent; with a 300 x 500 client area the
        /// buttons land at y = 500 - (30 + 21) = 449.
        /// </summary>
        const int InitialWidth = 300;
        const int InitialHeight = 500;
        const int ControlMarginW = 8;
        const int ControlMarginH = 30;
        const int ButtonHeight = 21;
        const int ButtonWidth = 64;


        #endregion

        #region ScheduleTagTreeNode Helper Class
        /// <summary>
        /// One row of the tree's data source. The tree reads its public properties by name, so Id,
        /// ParentId and TagChoice must keep matching the strings used in InitializeTree and
        /// GetSelectedTagChoice.
        /// </summary>
        private class ScheduleTagTreeNode
        {
            DrarotroScheduleHelper.ScheduleTagChoice mTagChoice;
            public ScheduleTagTreeNode(DrarotroScheduleHelper.ScheduleTagChoice tagChoice, Guid parentId)
            {
                mTagChoice = tagChoice;
                // Every node gets a fresh key, so adding the same choice twice yields two rows;
                // AddTagChoiceNode reuses header nodes to avoid that.
                mId = Guid.NewGuid();
                mText = (tagChoice.FieldType == DrarotroScheduleHelper.ScheduleTagFieldType.NotMapped ?
                    NotMappedText : tagChoice.Name);
                // Guid.Empty marks a root row, since every Id comes from Guid.NewGuid.
                mParentId = parentId;
            }
            Guid mId = Guid.Empty;
            public Guid Id
            {
                get { return mId; }
            }
            Guid mParentId = Guid.Empty;
            public Guid ParentId
            {
                get { return mParentId; }
            }
            string mText = string.Empty;
            public string Text
            {
                get { return mText; }
            }
            public DrarotroScheduleHelper.ScheduleTagChoice TagChoice
            {
                get { return mTagChoice; }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// mFieldName is set first because GetInitialValue reads it. InitializeComponent must run
        /// before the handlers are wired and the tree is filled, since those steps use treeList and
        /// btnOk.
        /// </summary>
        private ScheduleTagMappingDialog(ArrayList jobs, string jobScheduleTagColumnName, object[] tagChoices) : base()
        {
            mFieldName = jobScheduleTagColumnName;
            InitializeComponent();
            btnOk.Click += new EventHandler(btnOk_Click);
            this.treeList.DoubleClick += new EventHandler(btnOk_Click);
            this.treeList.FocusedNodeChanged += new FocusedNodeChangedEventHandler(treeList_FocusedNodeChanged);
            InitializeTree(tagChoices, GetInitialValue(jobs));
        }

        /// <summary>
        /// OK is enabled only while a selectable, non-header row has focus.
        /// </summary>
        private void treeList_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            DrarotroScheduleHelper.ScheduleTagChoice tc = GetSelectedTagChoice();
            btnOk.Enabled = (tc != null);
        }

        /// <summary>
        /// Handles both the OK button and a double-click in the tree. For the button, its
        /// DialogResult of OK closes the modal form on its own. A double-click must set
        /// DialogResult and close explicitly, and does so only for a selectable row, so
        /// double-clicking a header does nothing.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            mSelectedTagChoice = GetSelectedTagChoice();
            if ((sender == (object) treeList) && (mSelectedTagChoice != null))
            {
                DialogResult = btnOk.DialogResult;
                Close();
            }
        }

        /// <summary>
        /// Returns null when nothing is focused or the focused row is a header.
        /// </summary>
        private DrarotroScheduleHelper.ScheduleTagChoice GetSelectedTagChoice()
        {
            DrarotroScheduleHelper.ScheduleTagChoice tagChoice = null;
            if (treeList.FocusedNode != null)
            {
                tagChoice = (DrarotroScheduleHelper.ScheduleTagChoice) treeList.FocusedNode["TagChoice"];
                if (tagChoice.FieldType == DrarotroScheduleHelper.ScheduleTagFieldType.Header)
                {
                    tagChoice = null;
                }
            }
            return tagChoice;
        }

        #endregion

        #region Fields

        private string mFieldName;
        /// <summary>
        /// Starts as NotMapped but is overwritten on every OK click or double-click, so the caller
        /// gets the last selection.
        /// </summary>
        private DrarotroScheduleHelper.ScheduleTagChoice mSelectedTagChoice = DrarotroScheduleHelper.ScheduleTagChoice.NotMapped;
        #endregion

        #region Methods

        /// <summary>
        /// Prompt user for a schedule tag mapping to use as the job's mapping
        /// </summary>
        /// <param name="parent">Owning form</param>
		/// <param name="jobScheduleTagColumnName">Name of the column that the choice needs to be stored in</param>
		/// <param name="jobs">Collection of jobs to apply the schedule tag choice to</param>
		/// <returns>The choice made by the user, or null</returns>
        public static DrarotroScheduleHelper.ScheduleTagChoice PromptForScheduleTagChoice(
			Form parent, string jobScheduleTagColumnName, ArrayList jobs)
        {
            // Stays null for the caller when there are no choices, no jobs, or the dialog is
            // cancelled.
            DrarotroScheduleHelper.ScheduleTagChoice tagChoice = null;

			object[] tagChoices = DrarotroScheduleHelper.GetScheduleCostItemTagChoices(jobScheduleTagColumnName, jobs);
            if (
                (tagChoices != null) && (tagChoices.Length > 0) &&
                (jobs != null) && (jobs.Count > 0)
                )
            {
                // The jobs.Count > 0 check above is what lets GetInitialValue read jobs[0]; the
                // using block disposes the form after ShowDialog returns.
                using (ScheduleTagMappingDialog dialog = new ScheduleTagMappingDialog(jobs, jobScheduleTagColumnName, tagChoices))
                {
                    if (DialogResult.OK == dialog.ShowDialog(parent))
                    {
                        tagChoice = dialog.mSelectedTagChoice;
                    }
                }
            }
            return tagChoice;
        }
        /// <summary>
        /// The title and the help label both take the caption for mFieldName.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string tagName = DrarotroScheduleHelper.GetCostItemTagCaption(mFieldName, false);
            Text = tagName;
            lblHelp.Text = string.Format(UIContent.ScheduleTagMappingDialogLabelHelp, tagName);
        }

        /// <summary>
        /// Keeps the first job's value only if every other job matches it, ignoring case. For
        /// example "A", "a", "A" gives "A", while "A", "B" gives null and ends the loop. A null or
        /// empty first value skips the loop, and the result goes to CreateFromStoredValue either
        /// way.
        /// </summary>
        private DrarotroScheduleHelper.ScheduleTagChoice GetInitialValue(ArrayList jobs)
        {
            string initialValue = ((Job)jobs[0]).GetColumnString(mFieldName);
            for (int i = 1; ((i < jobs.Count) && !string.IsNullOrEmpty(initialValue)); i++)
            {
                if (String.Compare(initialValue, ((Job)jobs[i]).GetColumnString(mFieldName), true) != 0)
                {
                    initialValue = null;
                }
            }
			return DrarotroScheduleHelper.ScheduleTagChoice.CreateFromStoredValue(mFieldName, initialValue);
        }

        /// <summary>
        /// KeyFieldName and ParentFieldName are set before DataSource so the flat list shows as a
        /// hierarchy. PopulateColumns adds a column per public property, and the TagChoice column
        /// is hidden. BeginUpdate and EndUpdate batch the rebuild.
        /// </summary>
        private void InitializeTree(object[] tagChoices, DrarotroScheduleHelper.ScheduleTagChoice initialValue)
        {
            List<ScheduleTagTreeNode> nodes = new List<ScheduleTagTreeNode>();
            foreach (DrarotroScheduleHelper.ScheduleTagChoice tagChoice in tagChoices)
            {
                AddTagChoiceNode(tagChoice, nodes);
            }

            this.treeList.BeginUpdate();
            this.treeList.KeyFieldName = "Id";
            this.treeList.ParentFieldName = "ParentId";
            this.treeList.DataSource = nodes;
            this.treeList.PopulateColumns();
            this.treeList.Columns["TagChoice"].Visible = false;
            this.treeList.ExpandAll();
            this.treeList.BestFitColumns();
            // Focuses the row whose TagChoice equals the jobs' shared value; if no row matches, no
            // row is focused here.
            TreeListNode initialValueNode = this.treeList.FindNodeByFieldValue("TagChoice", initialValue);
            if (initialValueNode != null)
            {
                this.treeList.FocusedNode = initialValueNode;
                this.treeList.MakeNodeVisible(initialValueNode);
            }
            this.treeList.EndUpdate();
        }

        /// <summary>
        /// Returns the node for a choice after ensuring its ancestors exist. It recurses through
        /// GetParent first, so parents are added before children, and reuses header choices already
        /// in nodes so each header appears once. Example: the first ProjectActivityCode choice adds
        /// ActivityCodeHeader as a root, ProjectHeader under it and the choice under that. A second
        /// one reuses both headers and adds only its leaf.
        /// </summary>
        private ScheduleTagTreeNode AddTagChoiceNode(DrarotroScheduleHelper.ScheduleTagChoice tagChoice,
            List<ScheduleTagTreeNode> nodes)
        {
            DrarotroScheduleHelper.ScheduleTagChoice parentTagChoice = GetParent(tagChoice);
            ScheduleTagTreeNode parentTreeNode = null;
            if (parentTagChoice != null)
            {
                parentTreeNode = AddTagChoiceNode(parentTagChoice, nodes);
            }

            if (tagChoice.FieldType == DrarotroScheduleHelper.ScheduleTagFieldType.Header)
            {
                foreach (ScheduleTagTreeNode node in nodes)
                {
                    if (node.TagChoice == tagChoice)
                    {
                        return node;
                    }
                }
            }
            ScheduleTagTreeNode treeNode = new ScheduleTagTreeNode(
                tagChoice, (parentTreeNode == null) ? Guid.Empty : parentTreeNode.Id);
            nodes.Add(treeNode);
            return treeNode;
        }

        /// <summary>
        /// Maps a choice to the header it sits under, or null for a root. The checks for UdfHeader,
        /// ActivityCodeHeader and NotMapped come first, so those roots return null before their
        /// FieldType is tested. Global, EPS and Project headers sit under ActivityCodeHeader, so
        /// the tree is at most three levels deep.
        /// </summary>
        private DrarotroScheduleHelper.ScheduleTagChoice GetParent(DrarotroScheduleHelper.ScheduleTagChoice tagChoice)
        {
            if ((tagChoice == DrarotroScheduleHelper.ScheduleTagChoice.UdfHeader) ||
                (tagChoice == DrarotroScheduleHelper.ScheduleTagChoice.ActivityCodeHeader) ||
                (tagChoice == DrarotroScheduleHelper.ScheduleTagChoice.NotMapped))
            {
                return null;
            }
            else if ((tagChoice.FieldType == DrarotroScheduleHelper.ScheduleTagFieldType.DefaultUDF) ||
                (tagChoice.FieldType == DrarotroScheduleHelper.ScheduleTagFieldType.CustomUDF))
            {
                return DrarotroScheduleHelper.ScheduleTagChoice.UdfHeader;
            }
            else if (tagChoice.FieldType == DrarotroScheduleHelper.ScheduleTagFieldType.GlobalActivityCode)
            {
                return DrarotroScheduleHelper.ScheduleTagChoice.GlobalHeader;
            }
            else if (tagChoice.FieldType == DrarotroScheduleHelper.ScheduleTagFieldType.EPSActivityCode)
            {
                return DrarotroScheduleHelper.ScheduleTagChoice.EpsHeader;
            }
            else if (tagChoice.FieldType == DrarotroScheduleHelper.ScheduleTagFieldType.ProjectActivityCode)
            {
                return DrarotroScheduleHelper.ScheduleTagChoice.ProjectHeader;
            }
            else if ((tagChoice == DrarotroScheduleHelper.ScheduleTagChoice.GlobalHeader) ||
                (tagChoice == DrarotroScheduleHelper.ScheduleTagChoice.EpsHeader) ||
                (tagChoice == DrarotroScheduleHelper.ScheduleTagChoice.ProjectHeader))
            {
                return DrarotroScheduleHelper.ScheduleTagChoice.ActivityCodeHeader;
            }
            else
            {
                return null;
            }
        }


        #endregion

        #region Ui-generated Code

        /// <summary>
        /// Builds the controls in an order where each position uses the ones before it. Cancel sits
        /// at (228, 449) and OK at (156, 449). The help label is at (8, 30), sized 284 x 42. The
        /// tree is at (8, 102), with height 449 - 102 - 30 = 317. Anchors keep the buttons at
        /// bottom right and stretch the tree on resize. Enter and Esc map to OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(InitialWidth - (ControlMarginW + ButtonWidth), InitialHeight - (ControlMarginH + ButtonHeight));
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(ButtonWidth, ButtonHeight);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = UIContent.ScheduleTagMappingDialogButtonCancel;
            //
            // btnOk
            //
            this.btnOk = new System.Windows.Forms.Button();
            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(this.btnCancel.Left - ControlMarginW - ButtonWidth, this.btnCancel.Top);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(ButtonWidth, ButtonHeight);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = UIContent.ButtonOkText;

            //
            // lblHelp
            //
            this.lblHelp = new System.Windows.Forms.Label();
            this.lblHelp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblHelp.Location = new System.Drawing.Point(ControlMarginW, ControlMarginH);
            this.lblHelp.Name = "lblHelp";
            this.lblHelp.Size = new System.Drawing.Size(InitialWidth - ControlMarginW - ControlMarginW, 42);
            this.lblHelp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // treeList
            //
            this.treeList = new TalvoNix.UserInterface.TreeListEx();
            this.treeList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.treeList.Location = new System.Drawing.Point(ControlMarginW, this.lblHelp.Bottom + ControlMarginH);
            this.treeList.Name = "treeList";
            this.treeList.OptionsBehavior.Editable = false;
            this.treeList.OptionsView.ShowColumns = false;
            this.treeList.OptionsView.ShowIndicator = true;
            this.treeList.Size = new System.Drawing.Size(InitialWidth - ControlMarginW - ControlMarginW, this.btnOk.Top - this.treeList.Top - ControlMarginH);
            this.treeList.TabIndex = 0;
            //
            // ScheduleTagMappingDialog
            //
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lblHelp);
            this.Controls.Add(this.treeList);
            this.ClientSize = new System.Drawing.Size(InitialWidth, InitialHeight);
            this.Name = "ScheduleTagMappingDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
        private System.Windows.Forms.Label lblHelp;
        private TreeListEx treeList;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        #endregion
    }
}
