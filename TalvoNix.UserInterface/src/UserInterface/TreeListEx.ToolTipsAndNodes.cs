using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace TalvoNix.UserInterface
{
	public partial class TreeListEx
	{
		private readonly ToolTip mColumnToolTip = new ToolTip();
		private readonly Hashtable mColumnToolTips = new Hashtable();

		/// <summary>
		/// Raised when a cell's editor is opened; the handler may give another editor for
		/// editing than the one the cell is shown with.
		/// </summary>
		public event GetCustomNodeCellEditEventHandler CustomNodeCellEditForEditing;

		/// <summary>The height of the column header row.</summary>
		public int ColumnPanelRowHeight { get; set; } = -1;

		/// <summary>The widths of the tree's scroll bars.</summary>
		public ScrollInfo ScrollInfoPublic { get; } = new ScrollInfo();

		public class ScrollInfo
		{
			public int VScrollWidth
			{
				get { return SystemInformation.VerticalScrollBarWidth; }
			}
		}

		/// <summary>
		/// The tip shown while the mouse is over the cells of the column with the caption.
		/// </summary>
		public void SetColumnToolTip(string columnCaption, string toolTip)
		{
			mColumnToolTips[columnCaption] = toolTip;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (mColumnToolTips.Count == 0)
				return;
			TreeListHitInfo hitInfo = CalcHitInfo(e.Location);
			string text = hitInfo.Column != null ? mColumnToolTips[hitInfo.Column.GetCaption()] as string : null;
			if (mColumnToolTip.GetToolTip(this) != (text ?? string.Empty))
				mColumnToolTip.SetToolTip(this, text);
		}

		protected override RepositoryItem GetEditingRepositoryItem(TreeListNode node, TreeListColumn column, RepositoryItem repositoryItem)
		{
			if (CustomNodeCellEditForEditing == null)
				return repositoryItem;
			GetCustomNodeCellEditEventArgs args = new GetCustomNodeCellEditEventArgs(column, node, repositoryItem);
			CustomNodeCellEditForEditing(this, args);
			return args.RepositoryItem;
		}

		/// <summary>
		/// The keys (KeyFieldName values) of the expanded nodes; setting it expands those nodes
		/// and collapses the others.
		/// </summary>
		public ArrayList ExpandedNodeKeys
		{
			get
			{
				ArrayList keys = new ArrayList();
				NodesIterator.DoOperation(node =>
				{
					if (node.Expanded)
						keys.Add(node.GetValue(KeyFieldName));
				});
				return keys;
			}
			set
			{
				NodesIterator.DoOperation(node => node.Expanded = value != null && value.Contains(node.GetValue(KeyFieldName)));
			}
		}

		/// <summary>
		/// Loads the nodes not yet loaded so they can be expanded; this tree loads every node
		/// with its data source, so none is pending.
		/// </summary>
		public void ForcePendingReloadNodes()
		{
		}

		/// <summary>Whether the point lies on the border between two rows (within 3 pixels).</summary>
		public bool IsOnRowEdge(Point point)
		{
			TreeListNode above = CalcHitInfo(new Point(point.X, point.Y - 3)).Node;
			TreeListNode below = CalcHitInfo(new Point(point.X, point.Y + 3)).Node;
			return above != below;
		}
	}
}
