using System;
using System.Runtime.InteropServices;
using TalvoNix.CommonStrings;

namespace TalvoNix.UtilityServices.Configuration
{
    #region Exception class

    [ComVisible(true)]
    public class NetApiWrapperException : Exception
    {
        public NetApiWrapperException(string Message) : base(Message){}
    }
  
    #endregion

    //Exposes functionality of a few non-exposed functions in the Win32 Net API.
    //They were coded in the framework.
    [ComVisible(true)]
    public class NetApiWrapper
    {
        #region Error constants

        protected const int NO_ERROR = 0;
        protected const int ERROR_MORE_DATA = 234;
        protected const int ERROR_NOT_CONNECTED = 2250;

        #endregion

        #region WNetGetUniversalName
         
        public enum DriveType : int
        {
            DRIVE_UNKNOWN = 0,
            DRIVE_NO_ROOT_DIR = 1,
            DRIVE_REMOVABLE = 2,
            DRIVE_FIXED = 3,
            DRIVE_REMOTE = 4,
            DRIVE_CDROM = 5,
            DRIVE_RAMDISK = 6,
        }


        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct UNIVERSAL_NAME_INFO
        {
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string lpUniversalName;
        }

        protected const int UNIVERSAL_NAME_INFO_LEVEL = 0X00000001;

        [DllImport("mpr.dll", EntryPoint="WNetGetUniversalName", CharSet = CharSet.Auto)]
        private static extern int WNetGetUniversalName(string lpLocalPath, 
          int dwInfoLevel, ref UNIVERSAL_NAME_INFO lpBuffer, ref int lpBufferSize);

        [DllImport("mpr", EntryPoint="WNetGetUniversalName", CharSet = CharSet.Auto)]
        protected static extern int WNetGetUniversalName(string lpLocalPath, 
          int dwInfoLevel, IntPtr lpBuffer, ref int lpBufferSize);

        [DllImport("Kernel32.dll", EntryPoint="GetDriveType")]  
        private static extern int GetDriveType(string lpRootPathName); 

        /// <summary>
        /// Returns true if either the named process is running or the named service is installed,
        /// whatever state that service is in.
        /// </summary>
        public static bool CheckIsServer()
        {
            string processName = "BidBuildServer";

            bool IsRunning = false;
            try
            {
                IsRunning = System.Diagnostics.Process.GetProcessesByName(processName).Length > 0;
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
            if (IsRunning == false)
            {
                // GetServices failures are not caught here and propagate to the caller.
                foreach (System.ServiceProcess.ServiceController service in System.ServiceProcess.ServiceController.GetServices())
                {
                    if (service.ServiceName == "BID-BUILD Server")
                    {
                        IsRunning = true;
                        break;
                    }
                }
            }
            return IsRunning;
        }

        //Method return UNC path from a mapped path like 'Z:\site'
        public static string GetUncPath(string mappedDrive)
        {
            try
            {
                UNIVERSAL_NAME_INFO UnivName = new UNIVERSAL_NAME_INFO();
                int UnivNameSize = Marshal.SizeOf(UnivName);
                // The first call uses a buffer only the size of the struct, which normally returns
                // ERROR_MORE_DATA with the required size in UnivNameSize.
                int ret = WNetGetUniversalName(mappedDrive, UNIVERSAL_NAME_INFO_LEVEL, 
                    ref UnivName, ref UnivNameSize);
                if (ERROR_MORE_DATA == ret)
                {
                    IntPtr mem = Marshal.AllocHGlobal(UnivNameSize);
                    try
                    {
                        ret = WNetGetUniversalName(mappedDrive, 
                        UNIVERSAL_NAME_INFO_LEVEL, mem, ref UnivNameSize);
                        if (0 == ret)
                            UnivName = (UNIVERSAL_NAME_INFO)Marshal.PtrToStructure(mem, typeof(UNIVERSAL_NAME_INFO));
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(mem);
                    }
                }
                switch (ret)
                {
                    case NO_ERROR:
                        return UnivName.lpUniversalName;
                    case ERROR_NOT_CONNECTED:
                        Console.WriteLine("Share is not connected");
                        // Every failure, including paths that are not mapped, yields an empty
                        // string rather than null.
                        return String.Empty;
                    default:
                        return String.Empty;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                return String.Empty;
            }
        }
        #endregion

        #region NetShareAdd

        private enum NetError : int
        {
            NERR_Success = 0,                  /* This is the WIN32 equivalent of "NO_ERROR" */

            // Base of Net errors
            NERR_BASE = 2100,

            // The device or directory does not exist
            NERR_UnknownDevDir = NERR_BASE + 16, // 2116

            // Share name already exists on this server
            NERR_DuplicateShare = NERR_BASE + 18,// 2118

            // The buffer was too small to perform the request.
            NERR_BufTooSmall = NERR_BASE + 23, // 2123
        }

        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        [DllImport("Netapi32.dll")]
        private static extern int NetShareAdd([MarshalAs(UnmanagedType.LPWStr)] string strServer, int dwLevel, IntPtr buf, IntPtr parm_err);

        public enum SHARE_TYPE : ulong
        {
            STYPE_DISKTREE = 0x0UL,
            STYPE_PRINTQ = 0x1UL,
            STYPE_DEVICE = 0x2UL,
            STYPE_IPC = 0x3UL,
            STYPE_SPECIAL = 0x80000000UL,
        }

        [StructLayout(LayoutKind.Sequential)]
        struct SHARE_INFO_502
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string netname;
            public uint type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string remark;
            public int permissions;
            public int max_uses;
            public int current_uses;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string path;
            public IntPtr passwd;
            public int reserved;
            public IntPtr security_descriptor;
        }

        public static void CreateShare(string aServer, string aPath, string aShareName, string aShareDesc, SHARE_TYPE aShareType)
        {
            // An empty server name means the local machine (null for NetShareAdd); other names are
            // given a leading backslash pair.
            if (aServer.Length == 0)
                aServer = null;
            else if (!aServer.StartsWith(@"\\"))
                aServer = aServer.Insert(0, @"\\");
            // A single trailing backslash is removed, so "C:\data\" is shared as "C:\data".
            if (aPath.EndsWith("\\"))
                aPath = aPath.Substring(0, aPath.Length - 1);

            SHARE_INFO_502 aShareInfo = new SHARE_INFO_502();
            aShareInfo.netname = aShareName;
            aShareInfo.type = (uint)aShareType;
            // With a null security descriptor, the share gets the system's default permissions.
            aShareInfo.permissions = 0;
            aShareInfo.path = aPath;
            aShareInfo.passwd = IntPtr.Zero;
            aShareInfo.remark = aShareDesc;
            // -1 means there is no limit on concurrent connections.
            aShareInfo.max_uses = -1; //Unlimited
            aShareInfo.security_descriptor = IntPtr.Zero;
            IntPtr pTemp = IntPtr.Zero;
            // The struct holds pointers to marshalled strings. StructureToPtr with
            // fDeleteOld=false allocates those strings, and freeing only the block leaves them
            // allocated.
            IntPtr spBuffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(aShareInfo));
            try
            {
                Marshal.StructureToPtr(aShareInfo, spBuffer, false);
                int result = NetShareAdd(aServer, 502, spBuffer, pTemp);
                if (result != 0)
                {
                    // Duplicate shares and missing folders both arrive here as
                    // NetApiWrapperException, with the system message text.
                    throw new NetApiWrapperException(Win32ErrorCodeToMessage(result));
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(spBuffer);
            }
        }

        [DllImport("Kernel32.dll")]
        private static extern int FormatMessage(int flags, IntPtr source, int messageId, int languageId, System.Text.StringBuilder buffer, int size, IntPtr arguments);

        [DllImport("Netapi32.dll")]
        private static extern int NetShareEnum([MarshalAs(UnmanagedType.LPWStr)] string strServerName, int dwLevel, IntPtr buf, int prefmaxlen, IntPtr entriesread, IntPtr totalentries, IntPtr resume_handle);

        public static string GetShareName(string aServer, string aPath)
        {
            int pSize = Marshal.SizeOf(typeof(IntPtr));

            if (aServer.Length == 0)
                aServer = null;
            else if (!aServer.StartsWith(@"\\"))
                aServer = aServer.Insert(0, @"\\");

            if (aPath.EndsWith("\\"))
                aPath = aPath.Substring(0, aPath.Length - 1);
            // Matching ignores case, because both sides are lowercased and the comparison is
            // against the trimmed path.
            aPath = aPath.ToLower();

            IntPtr pResume = Marshal.AllocCoTaskMem(pSize);
            IntPtr pEntriesRead = Marshal.AllocCoTaskMem(pSize);
            IntPtr pBufOut = Marshal.AllocCoTaskMem(pSize);
            IntPtr pTotalEntries = Marshal.AllocCoTaskMem(pSize);

            try
            {
                int result;
                do
                {
                    Marshal.WriteIntPtr(pBufOut, IntPtr.Zero);
                    Marshal.WriteIntPtr(pEntriesRead, IntPtr.Zero);
                    Marshal.WriteIntPtr(pTotalEntries, IntPtr.Zero);
                    // The resume handle is reset on every pass, so each ERROR_MORE_DATA pass
                    // restarts the enumeration from the beginning.
                    Marshal.WriteIntPtr(pResume, IntPtr.Zero);

                    // prefmaxlen -1 asks for all entries at once, so ERROR_MORE_DATA should be
                    // rare.
                    result = NetShareEnum(aServer, 502, pBufOut, -1, pEntriesRead, pTotalEntries, pResume);
                    IntPtr ptrIncremental = Marshal.ReadIntPtr(pBufOut);
                    // The original buffer pointer is kept because NetApiBufferFree must receive
                    // the start of the block, not the advanced pointer.
                    IntPtr ptrBufOut = ptrIncremental;  // used for NetApiFree so that we can increment ptrIncremental
                    try
                    {
                        if (result == 0 || result == ERROR_MORE_DATA)
                        {
                            int entriesRead = Marshal.ReadInt32(pEntriesRead);

                            for (int i = 0; i < entriesRead; i++)
                            {
                                SHARE_INFO_502 item = (SHARE_INFO_502)Marshal.PtrToStructure(ptrIncremental, typeof(SHARE_INFO_502));
                                // The first share whose path matches is returned, and the finally
                                // block still frees the buffer.
                                if (item.path.ToLower().Equals(aPath))
                                    return item.netname;
                                // Entries are laid out as a packed array of SHARE_INFO_502, so the
                                // pointer steps forward by the struct size.
                                ptrIncremental = IntPtr.Add(ptrIncremental, Marshal.SizeOf(typeof(SHARE_INFO_502)));
                            }
                        }
                        else
                        {
                            throw new NetApiWrapperException(Win32ErrorCodeToMessage(result));
                        }
                    }
                    finally
                    {
                        NetApiBufferFree(ptrBufOut);
                    }
                } while (result == ERROR_MORE_DATA);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pResume);
                Marshal.FreeCoTaskMem(pEntriesRead);
                Marshal.FreeCoTaskMem(pBufOut);
                Marshal.FreeCoTaskMem(pTotalEntries);
            }

            // Not finding a share is reported by throwing, never by returning null.
            throw new NetApiWrapperException("A network share for " + aPath + " was not found.");
        }
        #endregion
        public static bool IsNetworkDrive(string rootPath)
        {
            return GetDriveType(rootPath) == (int)DriveType.DRIVE_REMOTE;
        }

        private static string Win32ErrorCodeToMessage(int ErrorCode)
        {
            System.Text.StringBuilder lBuffer = new System.Text.StringBuilder(1024);
            // 0x1000 is FORMAT_MESSAGE_FROM_SYSTEM. Net API codes in the 2100 range may produce no
            // text, and the message is then empty.
            FormatMessage(0x1000, IntPtr.Zero, ErrorCode, 0, lBuffer, lBuffer.Capacity, IntPtr.Zero);
            return lBuffer.ToString();
        }


        #region Service Stuff
        #region Service Control Manager Security and Access Rights
    /*
     * From the SDK:
     * The security descriptor associated with an object describes the security attributes of 
     * that object. When you create a service control manager object, the system checks the caller's 
     * process-access token for the requested access rights. If the requested access is granted, the 
     * system allocates an access token for the object with the granted access, creates the object, 
     * and then returns a handle to the object. If the requested access is denied, the caller does not get a handle to the 
     * new object. For more information, see Access Control Overview.
     */
        public enum ServiceControlAccessRights : int
        {
            StandardRightsRequired = 0xF0000, // Includes STANDARD_RIGHTS_REQUIRED
            Connect = 0x0001, //If this access right included, causes lookup.  Else, fails
            CreateService = 0x0002, //Required to call CreateService.
            EnumerateService = 0x0004, //Required to call EnumServicesStatus.
            Lock = 0x0008,//Required to call LockServiceDatabase.
            QueryLockStatus = 0x0010, //Required to call QueryServiceLockStatus.
            ModifyBootConfig = 0x0020, //Required to call NotifyBootConfigStatus.
            AllAccess = StandardRightsRequired | Connect | CreateService | EnumerateService | Lock | QueryLockStatus | ModifyBootConfig,
        }

        #endregion

        #region Service Control Manager methods
        /* 
         * From the SDK:
         * If the function succeeds, the return value is a handle to the specified SCM database.
         * If the function fails, the return value is NULL.
         */
        [DllImport("advapi32.dll")]
        public static extern IntPtr OpenSCManager(string lpMachineName, string lpSCDB, ServiceControlAccessRights desiredAccess);

        /* 
         * If it succeeds, the return value is a handle to the service. The caller should call CloseServiceHandle when the handle is no longer needed.
         * If the function fails, the return value is NULL. To get extended error information, call GetLastError.
         */
        [DllImport("advapi32.dll")]
        public static extern IntPtr OpenService(IntPtr hSCManager, string serviceName, ServiceControlAccessRights desiredAccess);

        /* 
         * If the function succeeds, the return value is nonzero.
         * If the function fails, the return value is zero, e.g. if an invalid handle is passed as a parameter.
         */
        [DllImport("advapi32.dll")]
        public static extern bool CloseServiceHandle(IntPtr hSCObject);

        #endregion
        #endregion
    }
}
