using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Asks for the kind of resource by which the cost item register is filtered; the kind of the
	/// current filter is preselected.
	/// </summary>
	public partial class FilterByResourceTypeDialog : HDBaseForm
	{
		public FilterByResourceTypeDialog(Job job, int? resourceType)
		{
			InitializeComponent();
			foreach (ResourceType type in ResourceFactory.GetFactory().GetResourceTypesMap().Values.Cast<ResourceType>().OrderBy(t => t.DisplayOrder))
			{
				cboResourceType.Items.Add(type);
				if (resourceType == type.ID)
				{
					cboResourceType.SelectedItem = type;
				}
			}
		}

		public int? SelectedResourceType
		{
			get { return (cboResourceType.SelectedItem as ResourceType)?.ID; }
		}

		public string SelectedResourceTypeCaption
		{
			get { return (cboResourceType.SelectedItem as ResourceType)?.DisplayName; }
		}
	}
}
