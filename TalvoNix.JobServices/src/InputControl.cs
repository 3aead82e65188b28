/*
 * Records that one column of another business object has an input control. Each record names that
 * object by its factory table name and UID, plus the column name. The factory creates records
 * through the three-argument constructor, reloads stored rows through the column-values
 * constructor, and finds them again by these three columns.
 */
using System;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	[Serializable]
	public class InputControl : BusinessObject
	{
		#region Data Members
		private string mColumnName;
		#endregion

		#region Constructors
		protected internal InputControl()
		{
		}

		/// <summary>
		/// Sets only the job and an in-memory column name, not the stored columns, so ColumnName
		/// returns the given name while FactoryTableName and BusinessObjectUID stay unset.
		/// </summary>
		internal InputControl(Job job, string columnName)
		{
			mJob = job;
			mColumnName = columnName;
		}

		protected internal InputControl(Job job, BusinessObject businessObject, 
			string columnName, InputControlFactory factory) : base(job, factory)
		{
			this.SetColumnValueDirect("FactoryTableName", businessObject.mFactory.TableName);
			this.SetColumnValueDirect("BusinessObjectUID", businessObject.UID);
			this.SetColumnValueDirect("ColumnName", columnName);
		}

		protected internal InputControl(Job job, object[] columnValues, InputControlFactory factory) : base(job, columnValues, factory)
		{
		}
        #endregion


        #region BusinessObject Overrides

        public override Type GetRecordDialogType()
        {
			return null;
        }

        #endregion


		#region Column Properties
		[DatabaseColumn("FactoryTableName", SqlDbType.NVarChar, 50)]
		public string FactoryTableName
		{
			get { return this.GetColumnString("FactoryTableName"); }
			set { SetColumnValueDirect("FactoryTableName", value); }
		}
		
		[DatabaseColumn("BusinessObjectUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid BusinessObjectUID
		{
			get { return this.GetColumnGuid("BusinessObjectUID"); }
			set { SetSafeDbGuidDirect("BusinessObjectUID", value); }
		}

		[DatabaseColumn("ColumnName", SqlDbType.NVarChar, 50)]
		public string ColumnName
		{
			get 
			{
				// A name passed to the internal constructor takes precedence over the stored
				// ColumnName column.
				if(mColumnName != null)
					return mColumnName;
				return this.GetColumnString("ColumnName"); 
			}
			set { SetColumnValueDirect("ColumnName", value); }
		}
		#endregion
	}
}
