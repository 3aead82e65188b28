/*
 * Checks a file's signature through the Windows WinVerifyTrust API. IsTrusted builds a
 * WINTRUST_FILE_INFO for the path, copies the action GUID and a WINTRUST_DATA built from it into
 * HGlobal memory owned by UnmanagedPointer instances, and reports trust only when the call returns
 * 0. The using blocks release that memory whether the call returns or throws.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace ElraLia.Core
{
    public static class CodeSigning
    {
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

        /// <summary>
        /// Returns the raw status code; the GUID and data blocks must stay allocated for the whole
        /// native call, which the using scope ensures.
        /// </summary>
        private static UInt32 WinVerifyTrust(string fileName)
        {
            var WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint result = 0;

            using (var fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            using (var guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
            using (var wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal))
            {
                WINTRUST_DATA wtd = new WINTRUST_DATA(fileInfo);
                IntPtr pGuid = guidPtr;
                IntPtr pData = wvtDataPtr;
                // The structures are copied into unmanaged memory because the native call takes
                // pointers to them.
                Marshal.StructureToPtr(WINTRUST_ACTION_GENERIC_VERIFY_V2, pGuid, true);
                Marshal.StructureToPtr(wtd, pData, true);
                result = WinVerifyTrust(IntPtr.Zero, pGuid, pData);
            }

            return result;
        }

        /// <summary>
        /// Any nonzero status, whatever its cause, counts as untrusted.
        /// </summary>
        public static bool IsTrusted(FileInfo finfo) => (WinVerifyTrust(finfo.FullName) == 0);
    }

    /// <summary>
    /// Mirrors the native file-info structure with Unicode strings and 8-byte packing; cbStruct
    /// carries its own marshalled size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        public UInt32 cbStruct;
        [MarshalAs(UnmanagedType.LPTStr)] public string pcwszFilePath;       // required, file name to be verified
        public IntPtr hFile;                                                // optional, open handle to FilePath
        public IntPtr pgKnownSubject;                                       // optional, subject type if it is known

        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;

            // Memory for the subject GUID is allocated only for a non-empty subject and freed in
            // Dispose; with Guid.Empty, as CodeSigning passes, nothing is allocated.
            if (subject != Guid.Empty)
            {
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
            else
            {
                pgKnownSubject = IntPtr.Zero;
            }
            hFile = IntPtr.Zero;
        }

        public void Dispose() => Dispose(true);

        private void Dispose(bool disposing)
        {
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(pgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(pgKnownSubject);
            }
        }
    }

    /// <summary>
    /// Owns one unmanaged block and frees it with the Marshal call matching its AllocMethod, on
    /// Dispose or from the finalizer; the pointer is zeroed after freeing, so a second Dispose does
    /// nothing.
    /// </summary>
    sealed class UnmanagedPointer : IDisposable
    {
        IntPtr m_ptr;
        AllocMethod m_meth;

        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            m_meth = method;
            m_ptr = ptr;
        }

        ~UnmanagedPointer() => Dispose(false);

        void Dispose(bool disposing)
        {
            if (m_ptr != IntPtr.Zero)
            {
                if (m_meth == AllocMethod.HGlobal)
                    Marshal.FreeHGlobal(m_ptr);
                else if (m_meth == AllocMethod.CoTaskMem)
                    Marshal.FreeCoTaskMem(m_ptr);
                m_ptr = IntPtr.Zero;
            }
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose() => Dispose(true);

        /// <summary>
        /// Lets the wrapper be passed where an IntPtr is expected; after disposal it yields
        /// IntPtr.Zero.
        /// </summary>
        public static implicit operator IntPtr(UnmanagedPointer ptr) => ptr.m_ptr;
    }
}
