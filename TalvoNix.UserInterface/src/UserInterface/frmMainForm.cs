using DevExpress.XtraBars.Ribbon;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The designer base of the program's main window: the action manager builds the File
	/// (backstage) view and the main ribbon pages for windows of this type.
	/// </summary>
	public partial class frmMainForm : HDBaseForm
	{
		public frmMainForm()
		{
			// The File (backstage) view that the ribbon's application button shows.
			Ribbon.ApplicationButtonDropDownControl = new BackstageViewControl { Ribbon = Ribbon };
		}
	}
}
