/*
 * Shows the cost category tree with an editable lookup column that assigns a price category to
 * each cost category. Choosing a value for a node writes it to the whole branch below, and each
 * ancestor is then recomputed to either its children's shared value or a variation marker, which
 * is painted as red text. SetCategoryGroups loads existing assignments into the tree.
 * GetCategoryGroups reads them back, grouping cost categories by price category UID at the highest
 * node whose branch is uniform. HandleConfigurePriceCategories runs the cycle: load, show modally,
 * and save only when the user confirms with OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.GUI
{
    public class PriceCategoryDialog : PriceCategoryForm
    {
        private readonly Job mJob;
        private DataTable mCategoryTable;
        private RepositoryItemLookUpEdit mLookUpEdit;
        private BusinessObjectLookUpController mBoluc;
        /// <summary>
        /// Marker held in a parent's lookup cell when its children disagree. It is compared against
        /// in drawing, in edit propagation and when collecting groups, so it must never be used as
        /// a real price category UID.
        /// </summary>
        private readonly Guid mVariationGuid = new Guid("{B8E2129B-9A2E-465D-AA4A-86530530F51C}");
        private const string mLookUpFieldName = "LookUpField";
        private const string mTreeLayoutKey = "PriceCategoryDialog.treeListEx1";

        public PriceCategoryDialog(Job job)
        {
            mJob = job;
            InitTreeList();
        }

        private void InitTreeList()
        {
            mCategoryTable = CostCategoryManager.GetCostCategoriesTable();
            // Extra per-row column the lookup column binds to; it holds the assigned price
            // category UID, the variation marker, or DBNull.
            mCategoryTable.Columns.Add(mLookUpFieldName, typeof(Guid));
            treeListEx1.TabIndex = 0;
            treeListEx1.ColumnPanelRowHeight = 30;
            // Rows whose ParentUID equals -1 become root nodes.
            treeListEx1.RootValue = -1;
            treeListEx1.CustomDrawNodeCell += HandleCustomDrawNodeCell;
            treeListEx1.OptionsBehavior.CloseEditorOnLostFocus = false;

            TreeListColumn categoryColumn = treeListEx1.Columns.AddField("Caption");
            categoryColumn.VisibleIndex = 0;
            categoryColumn.Caption = UIContent.CostCategory;
            categoryColumn.OptionsColumn.AllowSort = false;
            categoryColumn.Width = 250;
            TreeListEx.SetColumnReadOnly(categoryColumn, true);

            mLookUpEdit = new RepositoryItemLookUpEdit();
            mLookUpEdit.KeyDown += HandleLookUpKeyDown;
            mBoluc = new BusinessObjectLookUpController(mJob, PriceCategoryFactory.GetFactory(), treeListEx1,
                mLookUpEdit, true, null, null);
            mBoluc.Sort = "DisplayOrder";

            TreeListColumn lookUpColumn = treeListEx1.Columns.AddField(mLookUpFieldName);
            lookUpColumn.VisibleIndex = 2;
            lookUpColumn.Caption = UIContent.PriceCategoryDialog_LookUpColumnCaption;
            lookUpColumn.OptionsColumn.AllowSort = false;
            lookUpColumn.Width = 120;
            lookUpColumn.ColumnEdit = mLookUpEdit;

            treeListEx1.KeyFieldName = "UID";
            treeListEx1.ParentFieldName = "ParentUID";
            treeListEx1.DataSource = mCategoryTable.DefaultView;
            treeListEx1.InitCustomCaptions(mTreeLayoutKey);
            treeListEx1.InitLayout(mTreeLayoutKey);
            treeListEx1.CellValueChanged += HandleCellValueChanged;

            // Opens the first root so its children are visible when the dialog appears.
            treeListEx1.Nodes.FirstNode.Expanded = true;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (!Visible)
            {
                // The layout is saved whenever the dialog is hidden, including on close, under the
                // same key InitLayout restores from.
                treeListEx1.SaveLayout();
            }
        }

        #region Event Handlers

        /// <summary>
        /// Delete or Backspace empties the lookup editor. Exceptions are only logged, so a failure
        /// here does not interrupt keyboard handling.
        /// </summary>
        protected void HandleLookUpKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (!e.Handled)
                {
                    if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
                    {
                        if (sender is LookUpEdit)
                            ((LookUpEdit)sender).EditValue = null;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
        }

        protected void HandleCustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs args)
        {
            if (args.Column.FieldName == mLookUpFieldName)
            {
                // Only variation cells are custom drawn: the cell is blanked and the variation
                // caption is drawn in dark red, and Handled suppresses the default painting.
                if (DataAccessManager.GetSafeDbGuid(args.Node[args.Column.FieldName]) == mVariationGuid)
                {
                    TextEditViewInfo viewInfo = args.EditViewInfo as TextEditViewInfo;

                    if (viewInfo != null)
                    {
                        args.Graphics.FillRectangle(Brushes.White, args.Bounds);
                        args.Graphics.DrawString(UIContent.VariationText, args.Appearance.Font, Brushes.DarkRed,
                            viewInfo.GetTextBounds(), args.Appearance.GetStringFormat());
                        args.Handled = true;
                    }
                }
            }
        }

        protected void HandleCellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            Guid categoryGroup = DataAccessManager.GetSafeDbGuid(e.Value);

            // A variation value is not pushed down, since writing the marker into every descendant
            // would wipe their differing values.
            if (categoryGroup != mVariationGuid)
            {
                string categoryColumn = e.Column.FieldName;
                // Batches repainting while many cells change, and finally guarantees EndUpdate
                // runs even if propagation throws.
                treeListEx1.BeginUpdate();

                try
                {
                    SetBranchValues(e.Node, categoryColumn, categoryGroup);
                    SetParentValues(e.Node.ParentNode, categoryColumn);
                }
                finally
                {
                    treeListEx1.EndUpdate();
                }
            }

            // Runs after every change, including ignored variation values, so the OK state always
            // matches the current tree.
            UpdateOkButtonEnabled();
        }

        #endregion
        
        private void UpdateOkButtonEnabled()
        {
            // OK is disabled while any collected group is keyed by Guid.Empty.
            btnOk.Enabled = !GetCategoryGroups().Keys.Contains(Guid.Empty);
        }

        /// <summary>
        /// Depth-first write of the value to the node and every descendant. For example, a root
        /// with two children of three leaves each gets nine cells written.
        /// </summary>
        protected void SetBranchValues(TreeListNode node, string field, object value)
        {
            if (node == null)
                return;

            node[field] = value;

            foreach (TreeListNode child in node.Nodes)
                SetBranchValues(child, field, value);
        }

        protected void SetParentValues(TreeListNode node, string field)
        {
            if (node == null)
                return;

            bool variations = false;
            string tempValue = null;
            object sharedValue = null;

            foreach (TreeListNode child in node.Nodes)
            {
                // Values are compared as strings, so DBNull and null both become "" and count as
                // equal. Children holding A, A, B set the variation flag at B and stop scanning.
                string value = Convert.ToString(child[field]) ?? "";

                if (tempValue == null)
                {
                    tempValue = value;
                    sharedValue = child[field];
                }
                else if (tempValue != value)
                {
                    variations = true;
                    break;
                }
            }

            // A parent takes its children's shared value, or the variation marker if any two
            // children differ. The shared value is written as the first child holds it, and a node with no
            // children gets null. The recursion then continues up to the root, so one edit can
            // change every ancestor.
            node[field] = variations ? mVariationGuid : sharedValue;
            SetParentValues(node.ParentNode, field);
        }

        public Dictionary<Guid, List<CostCategory>> GetCategoryGroups()
        {
            var result = new Dictionary<Guid, List<CostCategory>>();
            // Starts from the first root node and descends only where a branch is mixed.
            GetLabeledNodes(result, treeListEx1.Nodes.FirstNode);
            return result;
        }

        private void GetLabeledNodes(Dictionary<Guid, List<CostCategory>> result, TreeListNode node)
        {
            try
            {
                bool onTop = false;

                // A node marked as variation has no single value of its own, so its children are
                // visited instead.
                if (DataAccessManager.GetSafeDbGuid(((DataRowView) treeListEx1.GetDataRecordByNode(node)).Row[mLookUpFieldName])
                    == mVariationGuid) onTop = true;

                if (!onTop)
                {
                    // A uniform node stands for its whole branch. Only its own category is added,
                    // and its descendants are not visited. Example: a variation root with child X
                    // set to P1 and a variation child Y whose leaves are Y1 set to P1 and Y2 set
                    // to P2 yields P1 mapped to [X, Y1] and P2 mapped to [Y2].
                    CostCategory category = CostCategoryManager.GetCostCategory(Convert.ToString(node["Name"]));
                    Guid label = DataAccessManager.GetSafeDbGuid(node[mLookUpFieldName]);

                    if (!result.ContainsKey(label))
                    {
                        result[label] = new List<CostCategory>();
                    }

                    result[label].Add(category);
                }
                else
                {
                    foreach (TreeListNode childNode in node.Nodes)
                    {
                        GetLabeledNodes(result, childNode);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged and reported, and the groups gathered so far are
                // still returned.
                LogManager.Log(ex);
                ErrorHandler.Instance.HandleException(ex);
            }
        }

        /// <summary>
        /// Writes DBNull straight into every table row, so no parent recomputation is needed
        /// afterwards.
        /// </summary>
        protected void ClearValues(string fieldName)
        {
            treeListEx1.BeginUpdate();
            try
            {
                object nullValue = DBNull.Value;
                foreach (DataRow row in mCategoryTable.Rows)
                {
                    row[fieldName] = nullValue;
                }
            }
            finally
            {
                treeListEx1.EndUpdate();
            }
        }

        public void SetCategoryGroups(PriceCategory[] priceCategories)
        {
            // Clearing first means any category not covered by the given price categories ends up
            // blank. A null array leaves the whole tree cleared.
            ClearValues(mLookUpFieldName);
            treeListEx1.BeginUpdate();

            try
            {
                if (priceCategories != null)
                {
                    foreach (PriceCategory priceCategory in priceCategories)
                    {
                        foreach (CostCategory category in priceCategory.GetCostCategories())
                        {
                            // Cost categories are matched to nodes by Name, and names with no node
                            // are skipped. Later price categories overwrite earlier ones on shared
                            // branches, because each assignment rewrites the branch and then
                            // recomputes its ancestors.
                            TreeListNode nodeToModify = treeListEx1.FindNodeByFieldValue("Name", category.Name);

                            if (nodeToModify != null)
                            {
                                SetBranchValues(nodeToModify, mLookUpFieldName, priceCategory.UID);
                                SetParentValues(nodeToModify.ParentNode, mLookUpFieldName);
                            }
                        }
                    }
                }
            }
            finally
            {
                treeListEx1.EndUpdate();
            }

            UpdateOkButtonEnabled();
        }

        public static void HandleConfigurePriceCategories(Job job)
        {
            // The dialog is disposed on exit, and assignments are written back only when the user
            // accepts with OK.
            using (PriceCategoryDialog pcd = new PriceCategoryDialog(job))
            {
                pcd.SetCategoryGroups(PriceCategoryFactory.GetFactory().GetPriceCategories(job));

                if (pcd.ShowDialog() == DialogResult.OK)
                {
                    PriceCategoryFactory.GetFactory().SetAssignments(job, pcd.GetCategoryGroups());
                }
            }
        }
    }
}
