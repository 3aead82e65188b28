/*
 * Exposes a job's stored settings as typed properties over the base column store: maintenance
 * shift values, budget and tracking flags, and auto-save. It also converts resource assembly codes
 * to UIDs and back. Both lookups read the in-memory ResourceAssemblies factory when the job is
 * loaded, and otherwise query the attached job database table. They return Guid.Empty or null when
 * the input is empty or nothing matches. The choices filter for the default maintenance labor
 * assembly admits only assemblies with a positive ManCount.
 */
using System;
using System.Data;
using System.Drawing;

using TalvoNix.DataAccess;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;

using TalvoNix.JobServices.BenchmarkServices;


namespace TalvoNix.JobServices
{
	public partial class Job : BusinessObject,
		TalvoNix.JobServices.BenchmarkServices.IBenchmarkJobSettings
	{
		#region Business Object

		#region DataAccess Calls

		/// <summary>
		/// The setter does not write the column directly: it passes the column prefix and 2 to
		/// UpdateWageScales.
		/// </summary>
		[DatabaseColumn("MaintenanceWageScale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Three, EnablingProperty = "IsMaintenanceShiftArrangementsCustom")]
		public double MaintenanceWageScale3 { get { return GetColumnDouble("MaintenanceWageScale3"); } set { UpdateWageScales("MaintenanceWageScale", 2, value); } }

		[DatabaseColumn("MaintenanceWorkHoursPerShift", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "IsMaintenanceShiftArrangementsCustom")]
		public double MaintenanceWorkHoursPerShift { get { return GetColumnDouble("MaintenanceWorkHoursPerShift"); } set { SetColumnValueDirect("MaintenanceWorkHoursPerShift", value); } }

		[DatabaseColumn("MaintenancePayHoursPerShift", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "IsMaintenanceShiftArrangementsCustom")]
		public double MaintenancePayHoursPerShift { get { return GetColumnDouble("MaintenancePayHoursPerShift"); } set { SetColumnValueDirect("MaintenancePayHoursPerShift", value); } }

		private Guid GetResourceAssemblyUid(string assemblyCode)
		{
			Guid uid = Guid.Empty;
			if (!string.IsNullOrEmpty(assemblyCode))
			{
				// When loaded, the result comes from the factory's business object, and an
				// assembly whose ManCount is zero yields Guid.Empty. The cast requires ManCount to
				// be boxed as a double, or it throws.
				if (IsLoaded)
				{
					BusinessObject assembly = BusinessObjectManager.Instance.GetFactory("ResourceAssemblies").GetBusinessObject(this, "Code", assemblyCode);
					if (assembly != null && (double)assembly.GetPropertyValue(assembly.Factory.GetColumnInfo("ManCount")) != 0)
					{
						uid = assembly.UID;
					}
				}
				else if (DataAccessManager.IsDatabaseAttached(this.Code))
				{
					// When not loaded, the whole table is loaded and filtered in memory.
					DataTable assemblies = DataAccessManager.LoadTable(this.Code, "ResourceAssemblies");
					if (assemblies != null)
					{
						// The code is passed through PrepForSql before it goes into the Select
						// filter expression. If several rows match, the first one wins.
						DataRow[] rows = assemblies.Select($"Code={DataAccessManager.PrepForSql(assemblyCode)}");
						if (rows != null && rows.Length > 0)
						{
							uid = DataAccessManager.GetSafeDbGuid(rows[0]["UID"]);
						}
					}
				}
			}

			return uid;
		}

		private string GetResourceAssemblyCode(Guid assemblyUid)
		{
			string resourceAssemblyCode = null;
			// An empty UID short-circuits to null without touching the factory or the database.
			if (Guid.Empty != assemblyUid)
			{
				if (IsLoaded)
				{
					BusinessObject laborAssembly = BusinessObjectManager.Instance.GetFactory("ResourceAssemblies").GetBusinessObject(this, assemblyUid);
					if (laborAssembly != null)
					{
						resourceAssemblyCode = laborAssembly.GetColumnString("Code");
					}
				}
				else if (DataAccessManager.IsDatabaseAttached(this.Code))
				{
					// Unlike the code lookup, this path filters through LoadTable rather than
					// loading every row.
					DataTable laborAssembly = DataAccessManager.LoadTable(this.Code, "ResourceAssemblies", $"UID={DataAccessManager.PrepForSql(assemblyUid)}");
					if (laborAssembly != null && laborAssembly.Rows.Count > 0)
					{
						resourceAssemblyCode = DataAccessManager.GetSafeDbString(laborAssembly.Rows[0]["Code"]);
					}
				}
			}

			return resourceAssemblyCode;
		}

		private void SetDefaultMaintenanceLaborAssemblyCode(string assemblyCode)
		{
			// The update event is raised only when the column write reports true. The current UID
			// is passed as both the old and the new value.
			if (SetColumnValueDirect("DefaultMaintenanceLaborAssemblyCode", assemblyCode))
			{
				Guid oldUid = this.DefaultMaintenanceLaborAssemblyUID;
				OnBusinessObjectUpdated("DefaultMaintenanceLaborAssemblyUID", oldUid, oldUid, true);
			}
		}

		public override Filter GetValidChoicesFilter(ColumnInfo columnInfo)
		{
			Filter filter = null;

			// The ManCount filter applies only to this column on a loaded job. Every other case
			// defers to the base filter.
			if (this.IsLoaded && columnInfo.mColumnName == "DefaultMaintenanceLaborAssemblyUID")
			{
				filter = new Filter();
				filter.AddCondition("ManCount", Condition.OperatorType.GREATER_THAN, 0);
			}
			else
			{
				filter = base.GetValidChoicesFilter(columnInfo);
			}

			return filter;
		}

		#endregion

		public static bool GetIsOriginalBudgetEstablished(string jobCode)
		{
			Job job = JobFactory.GetFactory().GetJob(jobCode);
			// An unknown job code returns false instead of throwing.
			return job != null && job.IsOriginalBudgetEstablished;
		}

		[DatabaseColumn("IsOriginalBudgetEstablished", SqlDbType.Bit, 1, IsReadOnly = true)]
		public bool IsOriginalBudgetEstablished
		{
			get { return GetColumnBool("IsOriginalBudgetEstablished"); }
			set { SetColumnValueDirect("IsOriginalBudgetEstablished", value); }
		}

		[DatabaseColumn("IsJobTrackingActive", SqlDbType.Bit, 1, IsReadOnly = true)]
		public bool IsJobTrackingActive
		{
			get { return GetColumnBool("IsJobTrackingActive"); }
			set { SetColumnValueDirect("IsJobTrackingActive", value); }
		}

		[DatabaseColumn("IsAutoSaveEnabled", SqlDbType.Bit, 1)]
		public bool IsAutoSaveEnabled
		{
			// On a cloud deployment the getter always returns true, even though the setter still
			// stores whatever value it is given.
			get { return AppConfiguration.Instance.IsCloudDeployment || GetColumnBool("IsAutoSaveEnabled"); }
			set { SetColumnValueDirect("IsAutoSaveEnabled", value); }
		}
		#endregion


		public static readonly string ReadableLibraryJobCode = UIContent.JobReadableLibraryCode;
		/// <summary>
		/// The default colors are kept as fully opaque packed ARGB integers rather than Color
		/// values.
		/// </summary>
		public static readonly int DefaultBenchmarkFlagColorLowArgb = Color.FromArgb(255, 198, 239, 206).ToArgb();
		public static readonly int DefaultBenchmarkFlagColorMedArgb = Color.FromArgb(255, 255, 255, 136).ToArgb();
		public static readonly int DefaultBenchmarkFlagColorHighArgb = Color.FromArgb(255, 255, 199, 206).ToArgb();

		public enum JobState
		{
			Thin,
			Loading,
			Loaded,
			Ready,
		}

		public enum ContributionWeightedBy
		{
			CurrentEstimate,
			CurrentBudget
		}
	}
}
