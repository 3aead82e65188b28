using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// What is needed to restore a deleted <see cref="BusinessObject"/>: its column values, the
	/// columns the user had entered by hand (its input controls), its snapshots and the undelete
	/// information of the objects deleted with it.
	/// </summary>
	public class UndeleteInfo
	{
		private readonly Job mJob;
		private readonly BusinessObjectFactory mFactory;
		private readonly Type mType;
		private readonly object[] mColumnValues;
		private readonly string[] mProtectedColumnNames;
		private readonly Hashtable mSnapshots;
		private readonly UndeleteInfo[] mChildUndeleteInfos;

		public UndeleteInfo(BusinessObject businessObject)
			: this(businessObject, (IEnumerable<BusinessObject>)null)
		{
		}

		/// <summary>
		/// Also keeps the undelete information of the given objects that are deleted with this one.
		/// </summary>
		public UndeleteInfo(BusinessObject businessObject, params BusinessObject[] deletedChildren)
			: this(businessObject, (IEnumerable<BusinessObject>)deletedChildren)
		{
		}

		public UndeleteInfo(BusinessObject businessObject, IEnumerable<BusinessObject> deletedChildren)
		{
			mJob = businessObject.JobAttachedTo;
			mFactory = businessObject.Factory;
			mType = businessObject.GetType();
			mColumnValues = (object[])businessObject.GetColumnValues().Clone();
			mSnapshots = businessObject.mSnapshots == null ? null : (Hashtable)businessObject.mSnapshots.Clone();

			ArrayList inputControls = InputControlFactory.GetFactory().GetInputControls(businessObject);
			if (inputControls != null && inputControls.Count > 0)
				mProtectedColumnNames = inputControls.Cast<InputControl>().Select(control => control.ColumnName).ToArray();

			if (deletedChildren != null)
			{
				List<UndeleteInfo> childUndeleteInfos = new List<UndeleteInfo>();

				foreach (BusinessObject child in deletedChildren)
				{
					if (child != null)
						childUndeleteInfos.Add(child.GetUndeleteInfo());
				}
				mChildUndeleteInfos = childUndeleteInfos.ToArray();
			}
		}

		public Job Job
		{
			get { return mJob; }
		}

		public BusinessObjectFactory Factory
		{
			get { return mFactory; }
		}

		/// <summary>The type of the deleted object.</summary>
		public Type Type
		{
			get { return mType; }
		}

		/// <summary>The column values of the deleted object, by the factory's column indices.</summary>
		public object[] ColumnValues
		{
			get { return mColumnValues; }
		}

		public object GetColumnValue(int columnIndex)
		{
			return mColumnValues[columnIndex];
		}

		/// <summary>The columns whose values the user had entered; null when none.</summary>
		public string[] ProtectedColumnNames
		{
			get { return mProtectedColumnNames; }
		}

		public Hashtable Snapshots
		{
			get { return mSnapshots; }
		}

		/// <summary>The undelete information of the objects deleted together with this one; null when none.</summary>
		public UndeleteInfo[] ChildUndeleteInfos
		{
			get { return mChildUndeleteInfos; }
		}

		/// <summary>Any value the deleting object wants back on restore.</summary>
		public object Tag { get; set; }
	}
}
