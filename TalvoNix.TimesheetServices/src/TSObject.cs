/*
 * Base class for timesheet and timesheet child objects managed by TSFactory. GetTimesheetUID
 * yields the owning timesheet: a timesheet's own UID, a ready child's TimesheetUID column, or
 * otherwise Guid.Empty.
 */
using System;
using TalvoNix.JobServices;

namespace TalvoNix.TimesheetServices
{
	[Serializable]
	public abstract class TSObject : BusinessObject
	{
		protected TSObject()
			: base()
		{
		}

		protected TSObject(Job job, TSFactory factory)
			: base(job, factory)
		{
		}

		protected TSObject(Job job, object[] columnValues, TSFactory factory)
			: base(job, columnValues, factory)
		{
		}

		#region AcceptChanges
		public virtual void AcceptChanges()
		{
			base.AcceptChanges();
		}
		#endregion

		public virtual bool CanBeSaved
		{
			get { return true; }
		}

		public Guid GetTimesheetUID()
		{
			if (this.Factory is JobServices.ITimesheetFactory)
			{
				return this.UID;
			}
			if ((this.Factory is JobServices.ITimesheetChildFactory) && this.IsReady)
			{
				return GetColumnGuid("TimesheetUID");
			}

			return Guid.Empty;
		}

		public virtual bool CanBeUnloaded
		{
			get { return !this.CanBeDisplayedInRecord || !this.IsDisplayedInRecord; }
		}

		#region "Api for TSDataReader" 
		/// <summary>
		/// Reloads an existing instance from a column-value array. The object is cleared and
		/// cached, then each database column except the key is set by mColumnIndex, with
		/// view-dependent values converted first and columns with mIndex &gt;= 0 set through the
		/// indexed property, and Init runs last.
		/// </summary>
		public void SetColumnValues(object[] objectValues)
		{
			Clear();
			CacheValues();
			foreach (ColumnInfo columnInfo in mFactory.ColumnInfos)
			{
				if (columnInfo.IsDatabaseColumn)
				{
					int index = columnInfo.mColumnIndex;
					if(index != mFactory.mKeyColumnIndex)
					{
						object value = objectValues[index];
						
						if(columnInfo.mIsViewDependentValue)
						{
							value = ConvertViewDependentColumnValue(columnInfo, value);
						}
						
						if(columnInfo.mIndex >= 0)
						{
							columnInfo.SetPropertyOnBusinessObject(this, value, columnInfo.mIndex);
						}
						else
						{
							columnInfo.SetPropertyOnBusinessObject(this, value);
						}
					}
				}
			}

			Init();
		}
		#endregion

		protected virtual void Clear()
        {
        }

        protected internal new BusinessObjectDeletedEventArgs OnBusinessObjectDeleted()
        {
            return base.OnBusinessObjectDeleted();
        }
	}
}
