using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Asks which assembly of the job is replaced by which other one wherever it is employed, and
	/// whether unique (changed) employments are replaced too and take the new assembly's defaults.
	/// </summary>
	public partial class SwapAssemblyDialog : HDBaseForm
	{
		private readonly BusinessObjectLookUpController mOriginalLookUp;
		private readonly BusinessObjectLookUpController mNewLookUp;

		public SwapAssemblyDialog(Job job)
		{
			InitializeComponent();
			mOriginalLookUp = new BusinessObjectLookUpController(job, ResourceAssemblyFactory.GetFactory(), null, lkupOriginal, false)
			{
				CanDisplayNewButton = false,
				IsPickRegister = true
			};
			mNewLookUp = new BusinessObjectLookUpController(job, ResourceAssemblyFactory.GetFactory(), null, lkupNew, false)
			{
				CanDisplayNewButton = false,
				IsPickRegister = true
			};
		}

		public ResourceAssembly OriginalAssembly
		{
			get { return (ResourceAssembly)mOriginalLookUp.SelectedValue; }
		}

		public ResourceAssembly NewAssembly
		{
			get { return (ResourceAssembly)mNewLookUp.SelectedValue; }
		}

		public bool ReplaceDelta
		{
			get { return chkReplaceDelta.Checked; }
		}

		public bool UseDefaultValues
		{
			get { return chkUseDefaultValues.Checked; }
		}
	}
}
