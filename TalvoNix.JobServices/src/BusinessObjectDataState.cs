/*
 * Holds one business object's column values, record state and per-column state flags as a
 * serializable unit. The constructor keeps the caller's arrays by reference, so later changes to
 * those arrays show through the properties. Afterwards, only the record state and column states
 * can be replaced, and only from derived classes or this assembly.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

using TalvoNix.NetworkServices.Common;

namespace TalvoNix.JobServices
{
	[Serializable]
	public class BusinessObjectDataState
	{
		#region Data Members
		protected BusinessObjectState mRecordState;
		protected object[] mColumnValues;
		protected ulong[] mColumnStates;
		#endregion

		#region Constructor
		public BusinessObjectDataState(object[] columnValues, BusinessObjectState recordState, ulong[] columnStates)
		{
			mColumnValues = columnValues;
			mRecordState = recordState;
			mColumnStates = columnStates;
		}
		#endregion

		#region Properties
		public object[] ColumnValues
		{
			get { return mColumnValues; }
		}
		public BusinessObjectState RecordState
		{
			get { return mRecordState; }
		}
		public ulong[] ColumnStates
		{
			get { return mColumnStates; }
		}
		#endregion

		#region Methods
		protected internal void SetRecordState(BusinessObjectState recordState)
		{
			mRecordState = recordState;
		}
		protected internal void SetColumnStates(ulong[] columnStates)
		{
			mColumnStates = columnStates;
		}
		#endregion
	}
}
