using System;
using System.Data;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for Factory.
	/// </summary>
	[Serializable]
	public class Factory : BusinessObject
	{
		#region Public Constructor
		
		protected internal Factory() {}
		/// <summary>
		/// Every factory record is created with the table name it describes.
		/// </summary>
		protected internal Factory( Job job, string tableName, FactoryFactory factory )
			: base( job, factory )
		{
			// when creating, must assign to columns via private methods to avoid
			// the column change trigger that the public properties use.  This can mess up
			// initial opening of a register w/ a custom column as the newly created
			// column gets a table change notification which we would prefer to avoid.
			this.SetColumnValueDirect( "TableName", tableName );
		}
		protected internal Factory(Job job, Object[] columnValues, FactoryFactory factory)
			: base(job, columnValues, factory)
		{}
		#endregion
	
		public override Type GetRecordDialogType()
		{
			return null;
		}

		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// Matches by table name, because the same table has a different record in another job.
			return ((FactoryFactory)this.mFactory).GetFactory( job, this.TableName );
		}

		/// <summary>
		/// Override GetDisplayColumnValueEx to handle the special display format for
		/// Description
		/// </summary>
		/// <param name="info"></param>
		/// <param name="columnName"></param>
		/// <returns></returns>
		protected override object GetDisplayColumnValueEx(
			ColumnInfo info, string columnName )
		{
			// The description is always taken from the registered factory's readable name and
			// never from the stored column; it is null when no factory is registered for the
			// table.
			if ( columnName == "Description" )
			{
				// shipped databases have a number of nulls in the Description column
				BusinessObjectFactory factory =
					BusinessObjectManager.Instance.GetFactory( this.TableName );

				return ( factory == null ? null : factory.HumanReadableName );
			}
			else
				return base.GetDisplayColumnValueEx (info, columnName);
		}
		#region Public Instance Properties
		
		[DatabaseColumn("Description", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsDisplayField=true, IsReadOnly=true, IsUniqueDescriptor = true)]
		public virtual string Description
		{
			get { return GetColumnString(); }
			set { SetColumnValueDirect("Description", value); }
		}
		[DatabaseColumn("TableName", SqlDbType.NVarChar, 50, IsUnique=true)]
		public virtual string TableName
		{
			get { return GetColumnString(); }
			set { SetColumnValueDirect("TableName", value); }
		}
		[DatabaseColumn("HasTags", SqlDbType.Bit, 1)]
		public virtual bool HasTags
		{
			get { return GetColumnBool(); }
			set { SetColumnValueDirect("HasTags", value); }
		}
		#endregion
		#region ToString()
		
		public override string ToString()
		{
			return this.Description;
		}
		#endregion
	}
}
