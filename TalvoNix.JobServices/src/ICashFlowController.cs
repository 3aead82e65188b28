namespace TalvoNix.JobServices
{
	// ICashFlowController
	//
	// The controller used by the cash flow subsystem. 
	// 
	public interface ICashFlowController
	{
		/// <summary>
		/// Creates a calculator bound to one job.
		/// </summary>
		ICashFlowCalculator CreateCashFlowCalculator(Job job);
		/// <summary>
		/// The two ShowDialog methods open the cash flow dialog from the register and from the main
		/// window.
		/// </summary>
		void ShowDialogFromRegister(Job job);
		void ShowDialogFromMain(Job job);
	}	// interface ICashFlowController
}
