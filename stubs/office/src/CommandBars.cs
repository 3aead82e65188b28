// Stand-in for the Office core interop assembly (office.dll, namespace Microsoft.Office.Core): the
// command bar interfaces and enums that the Microsoft Project integration calls. As in the real
// interop assembly these are interfaces only; an Office program implements them, and no Office
// program runs here (see the Microsoft.Office.Interop.MSProject stand-in).
// The enum values are those of the Office type library.
using System.Collections;

namespace Microsoft.Office.Core
{
	public enum MsoBarPosition
	{
		msoBarTop = 1
	}

	public enum MsoBarProtection
	{
		msoBarNoCustomize = 1,
		msoBarNoChangeVisible = 8
	}

	public enum MsoControlType
	{
		msoControlButton = 1
	}

	/// <summary>The program's menu bars and toolbars, by name or index.</summary>
	public interface CommandBars : IEnumerable
	{
		CommandBar this[object Index] { get; }

		CommandBar Add(object Name, object Position, object MenuBar, object Temporary);
	}

	public interface CommandBar
	{
		string Name { get; }
		bool Visible { get; set; }
		bool Enabled { get; set; }
		int Top { get; set; }
		int Left { get; set; }
		int Height { get; set; }
		int Width { get; set; }
		int RowIndex { get; set; }
		MsoBarProtection Protection { get; set; }
		CommandBarControls Controls { get; }

		CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive);
		void Reset();
	}

	public interface CommandBarControls
	{
		CommandBarControl this[object Index] { get; }

		CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary);
	}

	public interface CommandBarControl
	{
		bool BeginGroup { get; set; }
		bool Visible { get; set; }

		void Delete(object Temporary);
	}
}
