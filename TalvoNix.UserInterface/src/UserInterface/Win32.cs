/*
 * Declares user32.dll entry points for enumerating, finding, inspecting, showing and focusing
 * windows, for reading and writing window styles and for mouse capture, and wraps a few of them in
 * managed helpers. GetClassName and GetCaption read a window's text into a fixed-size buffer and
 * return it as a string. RestoreHwnd acts only on minimized windows, and IsAdministrator asks
 * Windows whether the current identity is in the built-in Administrators role. None of these
 * members keeps state, so they can be called in any order.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The Windows calls the program makes on other programs' windows (MS Project, Excel) and on
	/// its own (dragging a borderless form).
	/// </summary>
	public static class Win32
	{
		/// <summary>
		/// EnumWindows calls this once for each top-level window, passing lParam on unchanged;
		/// returning false from it stops the enumeration early.
		/// </summary>
		public delegate bool EnumChildProcCallback(IntPtr hwnd, IntPtr lParam);

		/// <summary>
		/// GWL_STYLE and GWL_EXSTYLE are the index arguments for GetWindowLongPtr and
		/// SetWindowLongPtr; SW_HIDE and SW_SHOW are ShowWindow commands.
		/// </summary>
		public const int GWL_STYLE = -16;
		public const int GWL_EXSTYLE = -20;
		public const int SW_HIDE = 0;
		public const int SW_SHOW = 5;
		/// <summary>
		/// Private because RestoreHwnd is the only method here that uses it.
		/// </summary>
		private const int SW_RESTORE = 9;

		[DllImport("user32.dll")]
		public static extern bool EnumWindows(EnumChildProcCallback callback, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

		[DllImport("user32.dll")]
		public static extern IntPtr GetDesktopWindow();

		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		[DllImport("user32.dll")]
		public static extern IntPtr GetParent(IntPtr hwnd);

		[DllImport("user32.dll")]
		public static extern bool IsWindowVisible(IntPtr hwnd);

		[DllImport("user32.dll")]
		private static extern bool IsIconic(IntPtr hwnd);

		[DllImport("user32.dll")]
		public static extern IntPtr SetFocus(IntPtr hwnd);

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hwnd);

		[DllImport("user32.dll")]
		public static extern bool ShowWindow(IntPtr hwnd, int command);

		[DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
		public static extern IntPtr GetWindowLongPtr(IntPtr hwnd, int index);

		[DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
		public static extern IntPtr SetWindowLongPtr(IntPtr hwnd, int index, IntPtr value);

		[DllImport("user32.dll")]
		public static extern int GetWindowThreadProcessId(IntPtr hwnd, uint processId);

		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hwnd, uint message, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern IntPtr MonitorFromWindow(HandleRef hwnd, uint flags);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetClassName(IntPtr hwnd, StringBuilder className, int maxCount);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount);

		public static string GetClassName(IntPtr hwnd)
		{
			// The 256-character buffer bounds the result: Windows copies at most Capacity
			// characters including the terminator, so a longer class name comes back cut off. The
			// count the call returns is ignored, and a failed call gives an empty string.
			StringBuilder name = new StringBuilder(256);
			GetClassName(hwnd, name, name.Capacity);
			return name.ToString();
		}

		public static string GetCaption(IntPtr hwnd)
		{
			// A caption longer than 511 characters is cut off in the same way.
			StringBuilder text = new StringBuilder(512);
			GetWindowText(hwnd, text, text.Capacity);
			return text.ToString();
		}

		/// <summary>
		/// Brings a minimized window back to its size.
		/// </summary>
		public static void RestoreHwnd(IntPtr hwnd)
		{
			// A window that is not minimized is left as it is: it is neither resized nor brought
			// to the front.
			if (IsIconic(hwnd))
				ShowWindow(hwnd, SW_RESTORE);
		}

		public static bool IsAdministrator()
		{
			// The check uses the token the process runs with, so under UAC a non-elevated member
			// of Administrators gets false.
			return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
		}
	}
}
