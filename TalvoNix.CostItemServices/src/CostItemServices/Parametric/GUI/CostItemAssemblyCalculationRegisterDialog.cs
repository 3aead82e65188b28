using TalvoNix.JobServices.GUI;

namespace TalvoNix.CostItemServices.Parametric.GUI
{
	/// <summary>
	/// The register of the calculations (formulas) of the job's cost item assemblies: the standard
	/// register of their factory.
	/// </summary>
	public class CostItemAssemblyCalculationRegisterDialog : StandardRegisterDialog
	{
	}
}
