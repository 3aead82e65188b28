using System.Collections;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Asks for a last confirmation of a swap or remove of a resource or assembly: the prompt
	/// above the list of the cost items it changes.
	/// </summary>
	public partial class SwapResourceConfirmationDialog : HDBaseForm
	{
		public SwapResourceConfirmationDialog(ArrayList affectedItems, string labelText, string formTitle)
		{
			InitializeComponent();
			Text = formTitle;
			lblMessage.Text = labelText;
			foreach (object item in affectedItems)
			{
				lstCostItems.Items.Add(item.ToString());
			}
		}
	}
}
