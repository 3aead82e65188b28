/*
 * A business object holding one localized, unique Description string of up to 50 characters,
 * stored through its factory's column API. Its text is what ToString returns.
 */
using System;
using System.Data;

using SD = System.Drawing;

using TalvoNix.DataAccess;
using TalvoNix.ActiveDirectoryServices;

using TalvoNix.UtilityServices.Configuration;

using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
    [Serializable]
    public class BareDescription: BusinessObject
	{

        internal protected BareDescription() {}

        internal protected BareDescription(Job job, string description, BareDescriptionFactory factory) :
            base(job, factory)
        {
            // Writes the column directly at construction so a new object starts with the given
            // text.
            SetColumnValueDirect("Description", (object) description);
        }

        internal protected BareDescription(Job job, object[] columnValues, BareDescriptionFactory factory)
            : base(job, columnValues, factory)
		{
		}

        /// <summary>
        /// Finds the object with the same Description in the target job, or returns null when this
        /// object is deleted or no match exists.
        /// </summary>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            BareDescription instance = null;
            if( !IsDeleted )
            {
				instance = ((BareDescriptionFactory) mFactory).GetBareDescription(job, Description);
            }
            return instance;
        }

		[DatabaseColumn("Description", SqlDbType.NVarChar, 50, 
			 HumanReadableIndex=0, IsDisplayField=true, IsUnique=true, IsUniqueDescriptor=true, IsLocalized=true)]
		public virtual string Description
		{
			get {return GetColumnString("Description");}
			set { SetColumnValueDirect("Description", value);}
        }

        public override string ToString()
        {
            return Description;
        }
	
	}
}
