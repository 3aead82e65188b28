// Stand-in for the Windows Script Host COM interop (Interop.IWshRuntimeLibrary), which no
// registry serves: the WshShell interface with the one member the code calls, CreateShortcut.
// It is bound late through IDispatch (DispId 1002 of IWshShell3), so the real Windows Script Host
// object does the work; off Windows there is no such COM object.
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ComImport, Guid("41904400-BE18-11D3-A28B-00104BD35090"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface WshShell
    {
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }
}
