using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Asks for the assembly by which the cost item register is filtered; the assembly of the
	/// current filter (by code) is preselected.
	/// </summary>
	public partial class FilterByAssemblyDialog : HDBaseForm
	{
		private readonly BusinessObjectLookUpController mLookUp;

		public FilterByAssemblyDialog(Job job, string assemblyCode)
		{
			InitializeComponent();
			mLookUp = new BusinessObjectLookUpController(job, ResourceAssemblyFactory.GetFactory(), null, lkupAssembly, false)
			{
				CanDisplayNewButton = false,
				IsPickRegister = true
			};
			if (!string.IsNullOrEmpty(assemblyCode))
			{
				mLookUp.SelectedValue = ResourceAssemblyFactory.GetFactory().GetBusinessObject(job, "Code", assemblyCode);
			}
		}

		public ResourceAssembly SelectedAssembly
		{
			get { return (ResourceAssembly)mLookUp.SelectedValue; }
		}
	}
}
