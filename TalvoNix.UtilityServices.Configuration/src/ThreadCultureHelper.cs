/*
 * Builds three cultures once per process, under a lock. They are the calling thread's culture at
 * first use (kept as the OS culture), a plain en-US culture used as the invariant one, and an
 * application culture. The application culture is en-US with the OS date formats and a copy of the
 * OS number format whose negative sign is forced to "-". An instance switches the current thread
 * to the invariant or application culture when constructed and restores the thread's earlier
 * culture on Dispose. Instances therefore belong in using blocks on one thread. The static helpers
 * give a thread the application culture plus a UI culture taken from configuration.
 */
using System;
using System.Globalization;
using System.Threading;

namespace TalvoNix.UtilityServices.Configuration
{
	public class ThreadCultureHelper : IDisposable
	{
		private static object mLockObject = new object();

		private const string NegativeSign = "-";
		private const int LcidEnUs = 1033;

		private static CultureInfo mApplicationCulture;
		private static CultureInfo mInvariantCulture;
		private static CultureInfo mOperatingSystemCulture;

		private CultureInfo mOriginalThreadCulture;
		private CultureInfo mThreadCulture;

		private static void CacheCultures()
		{
			lock (mLockObject)
			{
				// The null check inside the lock means the cultures are built only once, on the
				// first use of any of the three properties.
				if (mApplicationCulture == null)
				{
					// Cache operating system culture
					mOperatingSystemCulture = CultureInfo.CurrentCulture;

					// Create Invariant
					mInvariantCulture = new CultureInfo(LcidEnUs, false);

					// Create Application
					mApplicationCulture = new CultureInfo(LcidEnUs, false);
					mApplicationCulture.DateTimeFormat = mOperatingSystemCulture.DateTimeFormat;
					// The language setting of the en-US culture is LCID 1033.
					NumberFormatInfo applicationNumberFormat = (NumberFormatInfo)mOperatingSystemCulture.NumberFormat.Clone();
					applicationNumberFormat.NegativeSign = NegativeSign;
					mApplicationCulture.NumberFormat = applicationNumberFormat;
				}
			}
		}

		public static CultureInfo ApplicationCulture
		{
			get
			{
				CacheCultures();
				return mApplicationCulture;
			}
		}

		public static CultureInfo InvariantCulture
		{
			get
			{
				CacheCultures();
				return mInvariantCulture;
			}
		}

		public static CultureInfo OperatingSystemCulture
		{
			get
			{
				CacheCultures();
				return mOperatingSystemCulture;
			}
		}

		public static void AssignCultureToCurrentThread()
		{
			AssignCulture(Thread.CurrentThread);
		}

		public static void AssignCulture(Thread thread)
		{
			// This is a reference comparison, so only a thread that does not already hold the
			// cached instance is reassigned.
			if (thread != null && thread.CurrentCulture != ApplicationCulture)
			{
				thread.CurrentCulture = ApplicationCulture;
				LanguageUtility.SetUICultureFromConfig(thread);
			}
		}

		public ThreadCultureHelper(bool invariant)
		{
			mOriginalThreadCulture = Thread.CurrentThread.CurrentCulture;
			mThreadCulture = invariant ? InvariantCulture : ApplicationCulture;
			SetCulture();
		}

		public void SetCulture()
		{
			if (mThreadCulture != null)
			{
				Thread.CurrentThread.CurrentCulture = mThreadCulture;
			}
		}

		public void RestoreCulture()
		{
			if (mOriginalThreadCulture != null)
			{
				Thread.CurrentThread.CurrentCulture = mOriginalThreadCulture;
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Clearing the fields makes a second Dispose do nothing.
		/// </summary>
		public void Dispose()
		{
			if (mOriginalThreadCulture != null)
			{
				RestoreCulture();
				mOriginalThreadCulture = null;
				mThreadCulture = null;
			}
		}
		#endregion
	}
}
