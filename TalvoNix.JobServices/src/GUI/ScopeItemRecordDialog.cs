/*
 * Record dialog that adds nothing to BareDescriptionRecordDialog.
 */
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.GUI
{
	public class ScopeItemRecordDialog : BareDescriptionRecordDialog
	{
		public ScopeItemRecordDialog() : base()
		{
		}
	}
}
