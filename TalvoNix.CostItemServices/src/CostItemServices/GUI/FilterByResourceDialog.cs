using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Asks for the resource by which the cost item register is filtered; the resource of the
	/// current filter (by code) is preselected.
	/// </summary>
	public partial class FilterByResourceDialog : HDBaseForm
	{
		private readonly BusinessObjectLookUpController mLookUp;

		public FilterByResourceDialog(Job job, string resourceCode)
		{
			InitializeComponent();
			mLookUp = new BusinessObjectLookUpController(job, ResourceFactory.GetFactory(), null, lkupResource, false)
			{
				CanDisplayNewButton = false,
				IsPickRegister = true
			};
			if (!string.IsNullOrEmpty(resourceCode))
			{
				mLookUp.SelectedValue = ResourceFactory.GetFactory().GetResource(job, resourceCode);
			}
		}

		public Resource SelectedResource
		{
			get { return (Resource)mLookUp.SelectedValue; }
		}
	}
}
