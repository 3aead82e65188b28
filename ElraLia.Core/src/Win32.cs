using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ElraLia.Core
{
    /// <summary>
    /// Windows helpers used by the launcher and the progress forms: the administrator check and
    /// the window drag (ReleaseCapture + WM_NCLBUTTONDOWN through user32).
    /// </summary>
    public static class Win32
    {
        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        private static extern bool NativeReleaseCapture();

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr NativeSendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// True when the current user is in the built-in Administrators role.
        /// </summary>
        public static bool IsAdministrator()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Releases the mouse capture; user32 exists only on Windows, elsewhere nothing is done.
        /// </summary>
        public static bool ReleaseCapture()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && NativeReleaseCapture();
        }

        /// <summary>
        /// Sends a window message; user32 exists only on Windows, elsewhere nothing is sent.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? NativeSendMessage(hWnd, msg, wParam, lParam) : IntPtr.Zero;
        }
    }
}
