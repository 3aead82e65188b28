/*
 * Scopes the process-wide ServicePointManager.SecurityProtocol setting: constructing an instance
 * switches it to every protocol the enum defines except SystemDefault, Ssl3, Tls and Tls11, and
 * Dispose switches it back to the value seen at construction. Because the setting is global, other
 * requests in the process also use the narrowed set while an instance is alive. Wrap outgoing
 * HTTPS calls in a using block.
 */
using System;
using System.Threading;

using System.Net;

namespace ElraLia.Core
{
    public class EnforceSecurityProtocol : IDisposable
    {
        private readonly SecurityProtocolType mPrevSecurityProtocol;
        private readonly ReaderWriterLockSlim mClientLock = new ReaderWriterLockSlim();

        public EnforceSecurityProtocol()
        {
            var newSecurityProtocol = SecurityProtocolType.SystemDefault;
            // SystemDefault is 0, so starting from it and ORing in the allowed values leaves only
            // the remaining flags, such as Tls12 and any newer ones the enum defines.
            foreach (SecurityProtocolType val in Enum.GetValues(typeof(SecurityProtocolType)))
            {
                switch (val)
                {
                    case SecurityProtocolType.SystemDefault:
                    case SecurityProtocolType.Ssl3:
                    case SecurityProtocolType.Tls:
                    case SecurityProtocolType.Tls11:
                        break;
                    default:
                        newSecurityProtocol = newSecurityProtocol | val;
                        break;

                }
            }

            mClientLock.EnterUpgradeableReadLock();
            try
            {
                mPrevSecurityProtocol = ServicePointManager.SecurityProtocol;
                // Writes only when the value differs, so a setting that already matches is left
                // untouched.
                if (mPrevSecurityProtocol != newSecurityProtocol)
                {
                    mClientLock.EnterWriteLock();
                    try
                    {
                        ServicePointManager.SecurityProtocol = newSecurityProtocol;
                    }
                    finally
                    {
                        mClientLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                mClientLock.ExitUpgradeableReadLock();
            }
        }

        public void Dispose()
        {
            mClientLock.EnterUpgradeableReadLock();
            try
            {
                // Restores only if the current value differs from the one saved at construction.
                if (ServicePointManager.SecurityProtocol != mPrevSecurityProtocol)
                {
                    mClientLock.EnterWriteLock();
                    try
                    {
                        ServicePointManager.SecurityProtocol = mPrevSecurityProtocol;
                    }
                    finally
                    {
                        mClientLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                mClientLock.ExitUpgradeableReadLock();
            }
        }
    }
}
