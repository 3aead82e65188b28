using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The framework's delimited-text parser over a stream of UTF-8 text (clipboard blocks, see
	/// <see cref="BlockSelectionInfo.GetRealRows"/>).
	/// </summary>
	public class TextFieldParser2 : TextFieldParser
	{
		public TextFieldParser2(Stream stream)
			: base(stream, Encoding.UTF8, true)
		{
			TextFieldType = FieldType.Delimited;
		}
	}
}
