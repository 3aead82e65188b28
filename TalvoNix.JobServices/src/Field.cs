using System;
using System.Data;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for Field.
	/// </summary>
	[Serializable]
	public class Field : BusinessObject
	{
		#region Public Constructors
		
		protected internal Field() {}
		protected internal Field(Job job, Guid factoryUID, string fieldName, string caption,
			FieldFactory factory)
			: base(job, factory)
		{
			// when creating, must assign to columns via private methods to avoid
			// the column change trigger that the public properties use.  This can mess up
			// initial opening of a register w/ a custom column as the newly created
			// column gets a table change notification which we would prefer to avoid.
			this.SetColumnValueDirect("FieldName", fieldName);
			this.SetColumnValueDirect("FactoryUID", factoryUID);
			this.SetColumnValueDirect("Caption", caption);
		}
		protected internal Field(Job job, Object[] columnValues, FieldFactory factory)
			: base(job, columnValues, factory)
		{}
		#endregion

		public override Type GetRecordDialogType()
		{
			return null;
		}
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			Field like = null;
			// An empty FactoryUID, a missing factory, or one with no match in the target job all
			// give null.
			if ( this.FactoryUID != Guid.Empty )
			{
				Factory factory = FactoryFactory.GetFactory().GetFactory( this.mJob, this.FactoryUID );
				if ( factory != null )
				{
					Factory likeFactory = (Factory)factory.GetLikeInstance( job, null );
					if ( likeFactory != null )
					{
						like = ((FieldFactory)this.mFactory).GetField( job, likeFactory.UID, this.FieldName );
					}
				}
			}
			return like;
		}
		#region Public Instance Properties
		
		[DatabaseColumn("FieldName", SqlDbType.NVarChar, 50, HumanReadableIndex=0, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
		public virtual string FieldName
		{
			get { return GetColumnString(); }
			set { SetColumnValueDirect("FieldName", value); }
		}

		[DatabaseColumn("Caption", SqlDbType.NVarChar, 2000, HumanReadableIndex=1, IsDatabaseColumn = false, IsDisplayField = true, IsReadOnly = true)]
		public string Caption
		{
			get
			{
				string columnCaption = null;

				// When no factory record exists for FactoryUID, only the dictionary is used.
				Factory factory = FactoryFactory.GetFactory().GetFactory( mJob, FactoryUID );
				BusinessObjectFactory bof = factory == null ? null : BusinessObjectManager.Instance.GetFactory(
					factory.TableName );
				if (bof != null)
				{
					ColumnInfo ci = bof.GetColumnInfo(this.FieldName);
					if (ci != null)
					{
						columnCaption = ci.mCaption;
					}
				}
				// Falls back to the caption dictionary when the factory or its column gives no
				// caption.
				if (columnCaption == null) // try the dictionary
				{
					columnCaption = UserInterface.ColumnCaptionManager.GetColumnCaption(
						factory != null ? factory.TableName : String.Empty, this.FieldName, true);
				}
				// Line breaks become spaces so the caption fits on one line in lists.
				if (columnCaption.IndexOf("\n") > -1)
				{
					columnCaption = columnCaption.Replace("\n", " ");
				}

				return columnCaption;
			}
			// The value is always worked out on read, so anything assigned here is dropped.
			set {}
		}

		[DatabaseColumn("FactoryUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex=2, FactoryName = "TalvoNix.JobServices.FactoryFactory", IsReadOnly = true)]
		public virtual Guid FactoryUID
		{
			get { return GetColumnGuid(); }
			set { SetColumnValueDirect("FactoryUID", value); }
		}
		#endregion
		#region ToString()
		
		public override string ToString()
		{
			return this.Caption;
		}
		#endregion
	}
}
