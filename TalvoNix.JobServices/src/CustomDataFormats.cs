/*
 * Holds string constants naming the custom data formats for drag-and-drop data, clipboard info and
 * block selection.
 */
using System.Windows.Forms;

namespace TalvoNix.JobServices
{
	public class CustomDataFormats
	{
		public const string DragAndDropData = "BidBuildDragAndDropData";
        public const string ClipboardInfo = "BidBuildClipboardInfo";
	    public const string BlockSelectionInfo = "BidBuildBlockSelectionInfo";
		public CustomDataFormats ()
		{

		}
	}
}
