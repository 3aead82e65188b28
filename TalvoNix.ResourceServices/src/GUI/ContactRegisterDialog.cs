using TalvoNix.JobServices.GUI;

namespace TalvoNix.ResourceServices.GUI
{
	/// <summary>
	/// The register of the contacts (the address book): the standard register of a factory.
	/// </summary>
	public class ContactRegisterDialog : StandardRegisterDialog
	{
	}
}
