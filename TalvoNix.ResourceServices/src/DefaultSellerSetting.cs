/*
 * Stores one link of a contact to a resource as a pair of UID columns. The constructor sets both
 * directly for a new setting, and typed properties read them back.
 */
using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Makes a contact the default seller of a resource (resources dropped on a contact).
	/// </summary>
	[Serializable]
	public class DefaultSellerSetting : BusinessObject
	{
		/// <summary>
		/// The blank instance that DefaultSellerSettingFactory.Initialize hands to Init.
		/// </summary>
		protected internal DefaultSellerSetting()
		{
		}

		protected internal DefaultSellerSetting(Job job, Guid contactUID, Guid resourceUID, DefaultSellerSettingFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("ContactUID", contactUID);
			SetColumnValueDirect("ResourceUID", resourceUID);
		}

		protected internal DefaultSellerSetting(Job job, object[] columnValues, DefaultSellerSettingFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// ContactUID is the owner and main relation. Together with ResourceUID it forms the
		/// multicolumn unique pair that the factory's GetCommand also looks up by.
		/// </summary>
		[DatabaseColumn("ContactUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0, FactoryName = "TalvoNix.ResourceServices.ContactFactory", IsOwner = true, IsMainRelation = true, IsMulticolumnUniqueField = true)]
		public Guid ContactUID
		{
			get { return GetColumnGuid("ContactUID"); }
			set { SetColumnValueDirect("ContactUID", value); }
		}

		[DatabaseColumn("ResourceUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1, FactoryName = "TalvoNix.ResourceServices.ResourceFactory", IsMulticolumnUniqueField = true, IsDisplayField = true)]
		public Guid ResourceUID
		{
			get { return GetColumnGuid("ResourceUID"); }
			set { SetColumnValueDirect("ResourceUID", value); }
		}
	}
}
