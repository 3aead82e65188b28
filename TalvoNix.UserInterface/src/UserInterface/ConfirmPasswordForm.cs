using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Asks the user to type a new password once more, masked, to confirm it.
	/// </summary>
	public static class ConfirmPasswordForm
	{
		public static InputBoxResult Show(IWin32Window owner)
		{
			using (InputBox box = new InputBox("Confirm the password:", UIContent.Attention, null, true))
			{
				return box.ShowResult(owner);
			}
		}
	}
}
