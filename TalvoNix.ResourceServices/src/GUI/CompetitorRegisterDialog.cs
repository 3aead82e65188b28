using TalvoNix.JobServices.GUI;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// The register of the job's competitors (a tab of the job properties): the standard register
	/// of a factory.
	/// </summary>
	public class CompetitorRegisterDialog : StandardRegisterDialog
	{
	}
}
