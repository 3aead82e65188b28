/*
 * Provides the single factory for MeasurementSystem records. Initialize binds it to the
 * MeasurementSystem table and registers localized display text for the Both, English and Metric
 * names. Records are created through a CreateCommand paired with a name lookup, fetched by name or
 * UID, and rebuilt from row values. The convenience getters look up the three named systems.
 */
using System;
using System.Collections;

using TalvoNix.JobServices;
using TalvoNix.UtilityServices;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;

namespace TalvoNix.UnitConversionServices
{
	public class MeasurementSystemFactory : BusinessObjectFactory, IStaticFactory, IBareBonesFactory, ILockedFactory
	{
		/// <summary>
		/// Created on first use of the type. The private constructor is empty, so all setup happens
		/// in Initialize.
		/// </summary>
		private static MeasurementSystemFactory mInstance = new MeasurementSystemFactory();

		public static void Initialize()
		{
			mInstance.Init(new MeasurementSystem(), "MeasurementSystem");

			// The array alternates stored value and localized text, giving three pairs.
			mInstance.AddLocalizedColumnValues(MeasurementSystem.ColumnNameName,
				new string[] {
						MeasurementSystem.Both, UIContent.MeasurementSystemBoth,
						MeasurementSystem.English, UIContent.MeasurementSystemEnglish,
						MeasurementSystem.Metric, UIContent.MeasurementSystemMetric});
		}

		#region Constructor
		private MeasurementSystemFactory()
		{
		}
		#endregion

		#region GetFactory
		public static MeasurementSystemFactory GetFactory()
		{
			return mInstance;
		}
		#endregion

		#region Create Methods

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateMeasurementSystem(job);
		}

		public MeasurementSystem CreateMeasurementSystem(Job job)
		{
			// A null name makes CreateCommand use the MeasurementSystem constructor without a
			// name, and the paired lookup is keyed on null.
			return (MeasurementSystem)CreateBusinessObject(job, new CreateCommand(job, null), new GetCommand(null));
		}

		public MeasurementSystem CreateMeasurementSystem(Job job, string name)
		{
            return (MeasurementSystem)CreateBusinessObject(job, new CreateCommand(job, name), new GetCommand(name));
		}
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private string mName;

            public CreateCommand(Job job, string name)
			{
				mJob = job;
				mName = name;
            }
			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
                if (mName == null)
                {
                    return new MeasurementSystem(mJob, (MeasurementSystemFactory)factory);
                }
                return new MeasurementSystem(mJob, mName, (MeasurementSystemFactory)factory);
			}
			/// <summary>
			/// Gives null instead of a message when the record already exists.
			/// </summary>
			public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
			{
				return null;
			}
		}
		#endregion
		#region Get Methods

		public MeasurementSystem GetMeasurementSystem(Job job, string name)
		{
			return (MeasurementSystem)GetBusinessObject(job, MeasurementSystem.ColumnNameName, name);
		}

        public MeasurementSystem GetMeasurementSystem(Job job, Guid UID)
        {
            return (MeasurementSystem)GetBusinessObject(job, UID);
        }
        protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string name)
			{
				mColumnValues[MeasurementSystem.ColumnNameName] = name;
			}
		}

		#endregion

		#region CreateExistingBusinessObject
		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
            return new MeasurementSystem(job, columnValues, this);
		}
		#endregion

		#region Convenience Methods

		/// <summary>
		/// Each helper is a name lookup using one of the three stored names registered in
		/// Initialize.
		/// </summary>
		public MeasurementSystem GetEnglishSystem(Job job)
		{
			return GetMeasurementSystem(job, MeasurementSystem.English);
		}
		public MeasurementSystem GetMetricSystem(Job job)
		{
			return GetMeasurementSystem(job, MeasurementSystem.Metric);
		}
		public MeasurementSystem GetBothSystem(Job job)
		{
			return GetMeasurementSystem(job, MeasurementSystem.Both);
		}
		#endregion

		protected override Hashtable UpgradedColumnNames
		{
			get
			{
				// Pairs the current name column with the column name MeasureSystem. A new
				// Hashtable is built on each read.
				return new Hashtable() { 
					{ MeasurementSystem.ColumnNameName, "MeasureSystem" }
			};
			}
		}
	}
}
