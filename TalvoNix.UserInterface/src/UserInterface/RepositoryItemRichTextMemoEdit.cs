using DevExpress.XtraEditors.Repository;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// A memo editor for a column holding rich text (RTF); exports turn its value into plain text.
	/// </summary>
	public class RepositoryItemRichTextMemoEdit : RepositoryItemMemoEdit
	{
	}
}
