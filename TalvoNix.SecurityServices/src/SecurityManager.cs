using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace TalvoNix.SecurityServices
{
    /// <summary>
    /// The licence held by this process: its owner, its modules and the modules checked out.
    /// A licence is only obtained from a licence reader or licence server (settings in
    /// <see cref="AppConfiguration"/>); this build contains neither, so no licence is held:
    /// every module check refuses and nothing can be checked out, borrowed or returned.
    /// </summary>
    public class SecurityManager
    {
        private static readonly SecurityManager mInstance = new SecurityManager();

        private readonly Dictionary<ModuleFlags, ModuleInfo> mModules = new Dictionary<ModuleFlags, ModuleInfo>();
        private readonly HashSet<string> mCheckedOut = new HashSet<string>();

        private SecurityManager()
        {
        }

        public static SecurityManager Instance { get { return mInstance; } }

        public string CompanyName { get; private set; } = string.Empty;

        public string UserName { get; private set; } = string.Empty;

        public string SerialNumber { get; private set; } = string.Empty;

        public DateTime ExpirationDate { get; private set; } = DateTime.MinValue;

        public bool IsDemo { get; private set; }

        public bool IsNetworkLicense { get; private set; }

        public bool IsLockedToStandaloneMode { get; private set; }

        public bool IsConnectedToLicenseServer { get; private set; }

        public int BorrowDaysLimit { get; private set; }

        public bool CanBorrowAndReturn { get { return IsNetworkLicense && IsConnectedToLicenseServer; } }

        public bool HasModule(ModuleFlags module)
        {
            return mModules.ContainsKey(module) && ExpirationDate >= DateTime.Today;
        }

        public bool HasModules(IEnumerable<ModuleFlags> modules)
        {
            return modules.All(HasModule);
        }

        public ModuleInfo[] GetModuleInfos(bool refresh)
        {
            return mModules.Values.ToArray();
        }

        public BorrowedModuleInfo[] GetBorrowedModuleInfos()
        {
            BorrowedModuleInfo[] borrowed = mModules.Values.OfType<BorrowedModuleInfo>().ToArray();
            return borrowed.Length == 0 ? null : borrowed;
        }

        public bool IsCheckedOut(string moduleName)
        {
            return mCheckedOut.Contains(moduleName);
        }

        /// <summary>Takes a seat of the module; refused when the licence does not hold it.</summary>
        public bool CheckOut(out string message, ModuleFlags module)
        {
            if (!HasModule(module))
            {
                message = string.Format("No licence is available for {0}.", LicenseUtils.GetReadableName(module));
                return false;
            }

            mCheckedOut.Add(module.ToString());
            message = null;
            return true;
        }

        public void CheckIn(ModuleFlags module)
        {
            mCheckedOut.Remove(module.ToString());
        }

        /// <summary>Checks out again every module still marked in use; false if one is refused.</summary>
        public bool CheckOutFeaturesAlreadyInUse(out string message)
        {
            message = null;
            foreach (string moduleName in mCheckedOut.ToArray())
            {
                if (!CheckOut(out message, (ModuleFlags)Enum.Parse(typeof(ModuleFlags), moduleName)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>True when another process of this program is running.</summary>
        public bool CheckForMultipleInstances()
        {
            Process current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).Any(p => p.Id != current.Id);
        }

        public bool Borrow(string[] moduleNames, int days, out string message)
        {
            if (!CanBorrowAndReturn)
            {
                message = "Borrowing needs a connection to a network licence server.";
                return false;
            }

            message = null;
            return true;
        }

        public bool Return(string[] moduleNames, out string message)
        {
            if (!CanBorrowAndReturn)
            {
                message = "Returning needs a connection to a network licence server.";
                return false;
            }

            message = null;
            return true;
        }

        /// <summary>Reads the licence again; with no licence server connected nothing changes.</summary>
        public void RefreshLicense()
        {
        }
    }
}
