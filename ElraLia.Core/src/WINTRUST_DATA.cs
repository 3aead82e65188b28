/*
 * Mirrors the WinVerifyTrust input structure field for field, with sequential layout, so it can be
 * marshalled to native code. The constructor sets it up for one file: no UI, no revocation check
 * flags, and no state kept between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace ElraLia.Core
{
    /// <summary>
    /// The WINTRUST_DATA structure of WinTrust.h, set up to verify one file without any UI.
    /// The file information is copied into an unmanaged block that pFile points to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct WINTRUST_DATA
    {
        public UInt32 cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public UiChoice dwUIChoice;
        public RevocationCheckFlags fdwRevocationChecks;
        public UnionChoice dwUnionChoice;
        public IntPtr pFile;
        public StateAction dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public TrustProviderFlags dwProvFlags;
        public UIContext dwUIContext;

        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            // cbStruct must equal the marshalled size of this layout.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            dwUIChoice = UiChoice.NoUI;
            fdwRevocationChecks = RevocationCheckFlags.None;
            dwUnionChoice = UnionChoice.File;
            // The file info is copied into a fresh AllocHGlobal block, so pFile must be released
            // with Marshal.FreeHGlobal once the verification call is done. StructureToPtr gets
            // fDeleteOld false because the block held nothing before.
            pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, pFile, false);
            dwStateAction = StateAction.Ignore;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            dwProvFlags = TrustProviderFlags.RecovationCheckChainExcludeRoot;
            dwUIContext = UIContext.Execute;
        }
    }
}
