using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The cost category tree of cost dialogs: a tree list with the editors of its amount,
	/// percent, "is percent" and read-only columns (filled by CostCategoryTreeController).
	/// </summary>
	public class CostTreeControl : UserControl
	{
		public TreeListEx treeListEx1;
		public RepositoryItemTextEdit repositoryItemAmounts;
		public RepositoryItemTextEdit repositoryItemPercents;
		public RepositoryItemTextEdit repositoryItemReadOnly;
		public RepositoryItemCheckEdit repositoryItemIsPercent;

		public CostTreeControl()
		{
			treeListEx1 = new TreeListEx { Name = "treeListEx1", Dock = DockStyle.Fill };
			repositoryItemAmounts = new RepositoryItemTextEdit();
			repositoryItemPercents = new RepositoryItemTextEdit();
			repositoryItemReadOnly = new RepositoryItemTextEdit { ReadOnly = true };
			repositoryItemIsPercent = new RepositoryItemCheckEdit();
			treeListEx1.RepositoryItems.AddRange(new RepositoryItem[] { repositoryItemAmounts, repositoryItemPercents, repositoryItemReadOnly, repositoryItemIsPercent });
			Controls.Add(treeListEx1);
			Name = "CostTreeControl";
			Size = new System.Drawing.Size(400, 250);
		}
	}
}
