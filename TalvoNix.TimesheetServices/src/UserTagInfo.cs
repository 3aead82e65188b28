using System;

using TalvoNix.JobServices ;

namespace TalvoNix.TimesheetServices
{
	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// Provides a version of the UserTag class that can be serialized
	/// independent of a Job business object.
	/// </summary>
	//////////////////////////////////////////////////////////////////
	[ Serializable ]
	public class UserTagInfo
	{
		//////////////////////////////////////////////////////////
		/// <summary>
		/// Initializes a new UserTagInfo object. This constructor
		/// is used during deserialzation.
		/// </summary>
		//////////////////////////////////////////////////////////
		public UserTagInfo ()
		{
		}
		
		//////////////////////////////////////////////////////////
		/// <summary>
		/// Initializes a new UserTagInfo object.
		/// </summary>
		/// <param name="userTag">The source user tag.</param>
		//////////////////////////////////////////////////////////
		public UserTagInfo ( UserTag userTag )
		{
			// A null tag leaves all fields at their defaults, so the Code stays null and
			// RecreateUserTagUID yields Guid.Empty.
			if ( userTag != null )
			{
				mUID      = userTag.UID ;
				mCode     = userTag.Code ;
				
				// The register and field are stored by name because their UIDs differ between
				// jobs. They are used only to tell apart tags that share a code.
				Factory factory= FactoryFactory.GetFactory().GetFactory ( userTag.JobAttachedTo,userTag.RegisterUID ) ;
				
				if ( factory != null )
				    mFactoryName = factory.Description ;
				
				Field field= FieldFactory.GetFactory().GetField ( userTag.JobAttachedTo,userTag.FieldUID ) ;
				
				if ( field != null )
				    mFieldName = field.FieldName ;
			}
		}
		
		public Guid UID
		{
			get { return mUID ; }
			set { mUID = value ; }
		}
		
		public string Code
		{
			get { return mCode ; }
			set { mCode = value ; }
		}
		
		public string FactoryName
		{
			get { return mFactoryName ; }
			set { mFactoryName = value ; }
		}
		
		public string FieldName
		{
			get { return mFieldName ; }
			set { mFieldName = value ; }
		}
		
		Guid   mUID ;
		string mCode ;
		string mFactoryName ;
		string mFieldName ;
	}
}
