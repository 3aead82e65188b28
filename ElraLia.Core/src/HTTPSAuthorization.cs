/*
 * Obtains an Azure AD access token with the client-credential flow and keeps the resulting
 * authorization header for callers. AcquireAuthorization converts the secure client ID and secret
 * to unmanaged strings, clears the token cache so a fresh token is requested, makes the request
 * inside an EnforceSecurityProtocol scope, and zero-frees the unmanaged copies afterwards. The
 * Token property reads the last stored header.
 */
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace ElraLia.Core
{
    public class HTTPSAuthorization : IDisposable
    {
        private readonly HttpClient mClient;
        private readonly AuthenticationContext mAuthContext;
        private readonly Uri mAuthContextUri = new Uri(@"https://login.microsoftonline.com/common/");
        private string mToken;

        public HTTPSAuthorization()
        {
            var httpHandler = new HttpClientHandler() { ClientCertificateOptions = System.Net.Http.ClientCertificateOption.Automatic };
            mClient = new HttpClient(httpHandler);

            // false turns off authority validation for the fixed common endpoint.
            mAuthContext = new AuthenticationContext(mAuthContextUri.AbsoluteUri, false);
        }

        /// <summary>
        /// Null until AcquireAuthorization succeeds; afterwards holds the full header value, a
        /// Bearer token.
        /// </summary>
        public string Token
        {
            get
            {
                string.IsNullOrWhiteSpace(mToken);

                return mToken;
            }
        }

        //
        // The following caller structure ensures that Marshalling is performed properly and the sensitive data is
        // extricated promptly.
        //
        static readonly ReaderWriterLockSlim ClientLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public async Task AcquireAuthorization(Uri resourceUri, SecureString clientID, SecureString clientSecret)
        {
            var valuePtrID = IntPtr.Zero;
            var valuePtrCS = IntPtr.Zero;
            try
            {
                valuePtrID = Marshal.SecureStringToGlobalAllocUnicode(clientID);
                valuePtrCS = Marshal.SecureStringToGlobalAllocUnicode(clientSecret);

                mAuthContext.TokenCache.Clear();
                using (new EnforceSecurityProtocol())
                {
                    var authResult = await mAuthContext.AcquireTokenAsync(
                        resourceUri.AbsoluteUri,
                        new ClientCredential(Marshal.PtrToStringUni(valuePtrID), Marshal.PtrToStringUni(valuePtrCS)));

                    // Interlocked.Exchange publishes the new header atomically for concurrent
                    // readers of Token.
                    Interlocked.Exchange(ref mToken, authResult.CreateAuthorizationHeader());
                }
                return;
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.RequestCanceled)
            {
                // Don't do anything here - we're just factoring in the change that the request was canceled
                // because we already grabbed an aquisition token.
                return;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtrCS);
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtrID);
            }
        }

        public void Dispose() { mClient?.Dispose(); }
    }
}
