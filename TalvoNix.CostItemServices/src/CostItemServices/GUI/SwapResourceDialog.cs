using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Asks which resource of the job is replaced by which other one wherever it is employed, and
	/// whether unique (changed) employments are replaced too and take the new resource's defaults.
	/// </summary>
	public partial class SwapResourceDialog : HDBaseForm
	{
		private readonly BusinessObjectLookUpController mOriginalLookUp;
		private readonly BusinessObjectLookUpController mNewLookUp;

		public SwapResourceDialog(Job job)
		{
			InitializeComponent();
			mOriginalLookUp = new BusinessObjectLookUpController(job, ResourceFactory.GetFactory(), null, lkupOriginal, false)
			{
				CanDisplayNewButton = false,
				IsPickRegister = true
			};
			mNewLookUp = new BusinessObjectLookUpController(job, ResourceFactory.GetFactory(), null, lkupNew, false)
			{
				CanDisplayNewButton = false,
				IsPickRegister = true
			};
		}

		public Resource OriginalResource
		{
			get { return (Resource)mOriginalLookUp.SelectedValue; }
		}

		public Resource NewResource
		{
			get { return (Resource)mNewLookUp.SelectedValue; }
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
