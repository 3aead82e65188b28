/*
 * Defines the errors the server reports as plain serializable classes that do not derive from
 * System.Exception, so each object carries only the values needed to describe the error. The base
 * class keeps a raw message string; each subclass stores its own values and overrides Message to
 * insert them into a UIContent format string. DrarotroBatchSyncDataUtility uses
 * DrarotroServerTerminatedException's Message to mark unfinished batch and detail rows during
 * table setup. Because these are not exceptions, they are passed around as values instead of being
 * thrown.
 */
using System;
using TalvoNix.UserInterface;
using ADS = TalvoNix.ActiveDirectoryServices;

namespace TalvoNix.DrarotroIntegration.Common
{
	/// <summary>
	/// Base error type; the parameterless constructor leaves Message null, and subclasses replace
	/// Message so mMessage is unused there.
	/// </summary>
	[Serializable]
	public class DrarotroServerException
	{
		private string mMessage;

		public DrarotroServerException()
		{
		}
		public DrarotroServerException(string message)
		{
			mMessage = message;
		}

		/// <summary>
		/// Virtual so each subclass can build its text from its own fields on every read.
		/// </summary>
		public virtual string Message { get { return mMessage; } }
	}

	[Serializable]
	public class DrarotroVersionNotSupportedException : DrarotroServerException
	{
		private int mVersion;

		public DrarotroVersionNotSupportedException(int version)
		{
			mVersion = version;
		}

		public override string Message
		{
			// The unsupported version number fills the first placeholder of the UIContent text.
			get { return String.Format(UIContent.DrarotroVersionNotSupportedException, mVersion); }
		}
	}

	[Serializable]
	public class DrarotroDatabaseNotFoundException : DrarotroServerException
	{
		private string mDatabaseName;

		public DrarotroDatabaseNotFoundException(string databaseName)
		{
			mDatabaseName = databaseName;
		}

		public override string Message
		{
			get { return String.Format(UIContent.DrarotroDatabaseNotFoundException, mDatabaseName); }
		}
	}

	[Serializable]
	public class DrarotroServerTerminatedException : DrarotroServerException
    {
		public DrarotroServerTerminatedException()
		{
		}

		public override string Message
		{
			// Fixed text with no values; table setup writes it into the StatusDescription of rows
			// left unfinished.
			get { return UIContent.DrarotroServerTerminatedException; }
		}
	}

	[Serializable]
	public class DrarotroLoginNotSpecifiedException : DrarotroServerException
    {
		public DrarotroLoginNotSpecifiedException()
		{
		}

		public override string Message
		{
			// Formats the UIContent text without inserting any values.
			get { return String.Format(UIContent.DrarotroLoginNotSpecifiedException); }
		}
	}

	[Serializable]
	public class DrarotroProjectNotFoundException : DrarotroServerException
	{
		private string mProjectId;

		public DrarotroProjectNotFoundException(string projectId)
		{
			mProjectId = projectId;
		}

		public override string Message
		{
			get { return String.Format(UIContent.DrarotroProjectNotFoundException, mProjectId); }
		}
	}

	[Serializable]
	public class DrarotroProjectLockedException : DrarotroServerException
	{
		private string mJobCode;

		public DrarotroProjectLockedException(string jobCode)
		{
			mJobCode = jobCode;
		}

		public override string Message
		{
			get { return String.Format(UIContent.DrarotroProjectLockedException, mJobCode); }
		}
	}

	[Serializable]
	public class DrarotroProjectSyncInProgressException : DrarotroServerException
	{
		private string mJobCode;

		public DrarotroProjectSyncInProgressException(string jobCode)
		{
			mJobCode = jobCode;
		}

		public override string Message
		{
			get { return String.Format(UIContent.DrarotroProjectSyncInProgressException, mJobCode); }
		}
	}
	
	[Serializable]
	public class DrarotroJobNotFoundException : DrarotroServerException
	{
		private string mJobCode;

		public DrarotroJobNotFoundException(string jobCode)
		{
			mJobCode = jobCode;
		}

		public override string Message
		{
			get { return String.Format(UIContent.DrarotroJobNotFoundException, mJobCode); }
		}
	}

	[Serializable]
	public class DrarotroJobNotLoadedException : DrarotroServerException
	{
		private string mJobCode;

		public DrarotroJobNotLoadedException(string jobCode)
		{
			mJobCode = jobCode;
		}

		public override string Message
		{
			get { return String.Format(UIContent.DrarotroJobNotLoadedException, mJobCode); }
		}
	}

	[Serializable]
	public class DrarotroJobAccessDeniedException : DrarotroServerException
	{
		private string mJobCode;

		public DrarotroJobAccessDeniedException(string jobCode)
		{
			mJobCode = jobCode;
		}

		/// <summary>
		/// The stored job code is not used; the message is the generic access-denied text.
		/// </summary>
		public override string Message
		{
			get { return UIContent.AccessDenied; }
		}
	}

	[Serializable]
	public class DrarotroInvalidSchedulerException : DrarotroServerException
	{
		public DrarotroInvalidSchedulerException()
		{
		}

		public override string Message
		{
			get { return String.Format(UIContent.DrarotroInvalidSchedulerException); }
		}
	}

	[Serializable]
	public class DrarotroProjectNotCreatedByHDException : DrarotroServerException
	{
		private string mProjectId;
		private string mUdfFieldName;
		private string mRequiredValue;

		/// <summary>
		/// Project id, field name and required value fill the format's placeholders in that order.
		/// </summary>
		public DrarotroProjectNotCreatedByHDException(string projectId, string udfFieldName, string requiredValue)
		{
			mProjectId = projectId;
			mUdfFieldName = udfFieldName;
			mRequiredValue = requiredValue;
		}

		public override string Message
		{
			get {
				return String.Format(UIContent.DrarotroProjectNotCreatedByHDException,
					mProjectId, mUdfFieldName, mRequiredValue);
			}
		}
	}
}
