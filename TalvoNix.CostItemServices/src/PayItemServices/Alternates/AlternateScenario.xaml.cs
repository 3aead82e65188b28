/*
 * Represents a job-level grouping of alternates. Its assignments and pay items are found by asking
 * their factories for records whose AlternateScenarioUID equals this UID. Its Code is built from
 * the assigned alternates' codes each time it is read, and deleting the scenario first deletes the
 * linked assignments and pay items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.Alternates
{
	[Serializable]
	public class AlternateScenario : BusinessObject
	{
		protected internal AlternateScenario() { }
		protected internal AlternateScenario(Job job, AlternateScenarioFactory factory) : base(job, factory) { }
		protected internal AlternateScenario(Job job, object[] columnValues, AlternateScenarioFactory factory) : base(job, columnValues, factory) { }
		protected override object[] DeleteEx(object caller)
		{
			// Each query result is copied with ToList before deleting, so removing records does
			// not change a sequence that is still being enumerated; this object is passed as the
			// caller.
			foreach (AlternateScenarioAssignment assignment in GetAlternateScenarioAssignments().ToList())
				assignment.Delete(this, true);

			foreach (AlternateScenarioPayItem payItem in GetAlternateScenarioPayItems().ToList())
				payItem.Delete(this, true);

			return null;
		}
		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			// The display path asks for localized alternate codes, while the Code property uses
			// the raw ones.
			if (columnName == "Code")
				return this.GetCode(true);

			return base.GetDisplayColumnValueEx(info, columnName);
		}
		/// <summary>
		/// The column is marked as not a database column, so the value is computed from the
		/// assignments rather than stored.
		/// </summary>
		[DatabaseColumn("Code", System.Data.SqlDbType.NVarChar, 4000, IsDatabaseColumn = false, UseMemoEditor = false)]
		public string Code => this.GetCode(false);
		private string GetCode(bool localized)
		{
			string fullCode = string.Join("+", AlternateScenarioAssignmentFactory.GetFactory().GetBusinessObjects(mJob, "AlternateScenarioUID", this.UID).OfType<AlternateScenarioAssignment>()
				.OrderBy(x => x.Alternate.IsBase ? string.Empty : x.Alternate.Code)
				.Select(x => localized ? x.Alternate.GetDisplayColumnValue("Code") : (object)x.Alternate.Code).ToArray());

			// The Code column's declared length is passed to AddEllipses as the limit for the
			// joined string.
			int maxLength = this.mFactory.GetColumnInfo("Code").Length;
			return Utility.AddEllipses(fullCode, maxLength);
		}
		public IEnumerable<Alternate> GetAlternates() =>
			AlternateScenarioAssignmentFactory.GetFactory().GetBusinessObjects(mJob, "AlternateScenarioUID", this.UID).OfType<AlternateScenarioAssignment>().Select(x => x.Alternate);
		public IEnumerable<AlternateScenarioAssignment> GetAlternateScenarioAssignments() =>
			AlternateScenarioAssignmentFactory.GetFactory().GetBusinessObjects(mJob, "AlternateScenarioUID", this.UID).OfType<AlternateScenarioAssignment>();
		public IEnumerable<AlternateScenarioPayItem> GetAlternateScenarioPayItems() =>
			AlternateScenarioPayItemFactory.GetFactory().GetBusinessObjects(mJob, "AlternateScenarioUID", this.UID).OfType<AlternateScenarioPayItem>();
		public override string ToString() => $"{ReadableName} '{this.Code}'";
	}
}
