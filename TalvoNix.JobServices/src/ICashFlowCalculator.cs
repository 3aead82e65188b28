namespace TalvoNix.JobServices
{
	// ICashFlowCalculator
	//
	// Defines the operations necessary to calculate a Job's cash flow.
	// 
	public interface ICashFlowCalculator
	{
		/// <summary>
		/// Converge and Calculate each return a double result; how the two differ is up to the
		/// implementation.
		/// </summary>
		double Converge();
		double Calculate();
	}	// interface ICashFlowCalculator
}
