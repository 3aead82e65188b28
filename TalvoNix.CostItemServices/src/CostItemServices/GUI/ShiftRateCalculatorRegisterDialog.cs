using TalvoNix.JobServices.GUI;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// The register of the job's shift/rate calculators: the standard register of their factory.
	/// </summary>
	public class ShiftRateCalculatorRegisterDialog : StandardRegisterDialog
	{
	}
}
