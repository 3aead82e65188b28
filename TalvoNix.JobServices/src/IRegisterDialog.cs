using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	// IRegisterDialog
	// 
	// Implement this interface on register dialog clients that need to be initialized
	// with a job and a factory.
	// 
	public interface IRegisterDialog : IRegisterForm
	{
		/// <summary>
		/// Must be called before the register dialog is used.
		/// </summary>
		void Init(Job job, BusinessObjectFactory factory);
	}
} // namespace
