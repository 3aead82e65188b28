/*
 * Stores one parametric table as a business object whose columns and rows are separate business
 * objects, found through their factories by this table's UID. An empty owning-assembly UID makes
 * the table a standard table. CreateChildren adds one default key column. CloneTo copies the table
 * record, reshapes the target's columns, removes its deletable rows, then clones the source
 * columns and rows onto it. DeleteEx removes rows before columns. Static caches, switched on by
 * InitializeEvaluationCaches and off by DisposeEvaluationCaches, speed up lookups of rows by key,
 * columns by name and the key column, but only on the business-object request thread.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.Parametric
{
	/// <summary>
	/// Every persisted property reads and writes a named column through the base class accessors,
	/// and the DatabaseColumn attributes describe how each column is stored and shown.
	/// </summary>
	[Serializable()]
	public class CostItemAssemblyTable : BusinessObject, ICostItemAssemblyTableComponent, ICostItemAssemblyComponent, IFilterable, IComparable
	{
		/// <summary>
		/// In this file it serves only as a threshold in CloneTo: more than this many cells (rows
		/// times columns), together with more than 100 rows, turns on the progress bar.
		/// </summary>
		public const int MaxNumberOfColumns = 1000;
		public const string DefaultColumnName = "CODE";
		/// <summary>
		/// Besides describing the default column, this string is also used as the column name for
		/// the table's own Code, both when the code is set in the constructor and when
		/// GetLikeInstance looks tables up by code.
		/// </summary>
		public const string DefaultColumnDescription = "Code";

		protected internal CostItemAssemblyTable()
		{
		}

		protected internal CostItemAssemblyTable(Job job, string code, CostItemAssemblyTableFactory factory)
			: base(job, factory)
		{
			// This writes the Code column, because the constant's value is used here as a column
			// name.
			SetColumnValueDirect(DefaultColumnDescription, code);
		}

		protected internal CostItemAssemblyTable(Job job, object[] columnValues, CostItemAssemblyTableFactory factory)
			: base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// Adds the single default column while a batch is held on the column factory, so the
		/// column and its settings are created together.
		/// </summary>
		protected override void CreateChildren()
		{
			using (new BatchHelper(mJob, CostItemAssemblyTableColumnFactory.GetFactory()))
			{
				CostItemAssemblyTableColumn column = CostItemAssemblyTableColumnFactory.GetFactory().CreateCostItemAssemblyTableColumn(mJob, this);
				column.Name = DefaultColumnName;
				column.Description = DefaultColumnDescription;
				column.ColumnTypeID = 1;
				// GetKeyColumn and GetCachedKeyColumn locate the key column by this flag, so a
				// table built here has exactly one key column at creation.
				column.IsUniqueKey = true;
				column.IsSort = true;
			}
		}

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();

			// When the factory has default parents, the first one must be a CostItemAssembly, or
			// the cast throws; its UID becomes this table's owner.
			if (mFactory.DefaultParentBusinessObjects != null)
				SetColumnValueDirect("CostItemAssemblyUID", ((CostItemAssembly) mFactory.DefaultParentBusinessObjects[0]).UID);
		}

		public override void UpdateSecurityFields(string userName, DateTime time)
		{
			base.UpdateSecurityFields(userName, time);

			// Passes the same user and time to the owning assembly when one is found, so editing a
			// table also updates its assembly's change fields.
			CostItemAssembly costItemAssembly = GetCostItemAssembly();

			if (costItemAssembly != null)
				costItemAssembly.UpdateSecurityFields(userName, time);
		}

		public override Type GetRecordDialogType()
		{
			return typeof(GUI.CostItemAssemblyTableRecordDialog);
		}

		/// <summary>
		/// Finds this table's counterpart in another job. It first looks in the batch clone map.
		/// Failing that, an ordinary job matches on Code alone, while a library job also requires
		/// matching resource file, geographic area, wage zone and organizational category. A
		/// candidate owned by a different assembly than the given parent is rejected.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			BusinessObject likeInstance = null;

			Dictionary<BusinessObject, BusinessObject> objectsCloned = mFactory.GetObjectsClonedInBatch(job);

			if (objectsCloned == null || !objectsCloned.TryGetValue(this, out likeInstance))
			{
				// In a non-library job the first table with the same code is taken, without
				// comparing the four references.
				if (!job.IsLibraryJob)
					likeInstance = mFactory.GetBusinessObject(job, DefaultColumnDescription, Code);
				else
				{
					// Set by any of the four calls below, and never cleared, when a referenced
					// object exists in this job but has no counterpart in the target job.
					bool tagCouldNotBeFound = false;

					// Example: a source with no wage zone yields Guid.Empty and can still match a
					// target table with an empty wage zone. A source whose wage zone has no
					// counterpart in the target sets the flag, and then no search is made.
					Guid resourceFileUID = GetLikeInstanceUID(job, CostItemAssemblyTableFactory.ColumnNames.ResourceFileUID, ref tagCouldNotBeFound);
					Guid geographicAreaUID = GetLikeInstanceUID(job, CostItemAssemblyTableFactory.ColumnNames.GeographicAreaUID, ref tagCouldNotBeFound);
					Guid wageZoneUID = GetLikeInstanceUID(job, CostItemAssemblyTableFactory.ColumnNames.WageZoneUID, ref tagCouldNotBeFound);
					Guid organizationalCategoryUID = GetLikeInstanceUID(job, CostItemAssemblyTableFactory.ColumnNames.OrganizationalCategoryUID, ref tagCouldNotBeFound);

					if (!tagCouldNotBeFound)
					{
						// Several tables can share a code; the first one whose four references all
						// match is chosen.
						foreach (CostItemAssemblyTable tmpTable in mFactory.GetBusinessObjects(job, DefaultColumnDescription, Code))
						{
							if (tmpTable.ResourceFileUID == resourceFileUID &&
								tmpTable.GeographicAreaUID == geographicAreaUID &&
								tmpTable.WageZoneUID == wageZoneUID &&
								tmpTable.OrganizationalCategoryUID == organizationalCategoryUID)
							{
								likeInstance = tmpTable;
								break;
							}
						}
					}
				}
			}

			if (likeInstance != null)
			{
				CostItemAssembly costItemAssembly = parent as CostItemAssembly;

				//Need to verify whether the table are the same as JobA->TableA and ParentA->TableB
				//would fail because TableA.IsEqualTo(TableB) is true due to having same declarations.
				if (((CostItemAssemblyTable) likeInstance).GetCostItemAssembly() != costItemAssembly)
					likeInstance = null;
			}

			return likeInstance;
		}

		/// <summary>
		/// Resolves the object referenced by the given column in this table's own job, using the
		/// factory declared for that column, then maps it to the target job. It returns Guid.Empty
		/// both when nothing is referenced and when no counterpart exists, but only the second case
		/// sets the flag.
		/// </summary>
		private Guid GetLikeInstanceUID(Job job, string columnName, ref bool couldNotFindLikeTag)
		{
			BusinessObject tag = mFactory.GetColumnInfo(columnName).Factory.GetBusinessObject(mJob, GetColumnGuid(columnName));
			BusinessObject like = null;

			if (tag != null)
			{
				like = tag.GetLikeInstance(job, null);

				if (like == null)
					couldNotFindLikeTag = true;
			}

			if (like != null)
				return like.UID;

			return Guid.Empty;
		}

		/// <summary>
		/// The record is always cloned with isMove false; a move is finished only after columns and
		/// rows are copied, by deleting this source table.
		/// </summary>
		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
		{
			using (new BatchHelper(job, mFactory))
			{
				CostItemAssemblyTable table = base.CloneTo(job, false, out cloned, parentColumnName, newParent) as CostItemAssemblyTable;

				if (cloned)
				{
					bool childCloned;

					//Table must be cloned before rows are cloned
					foreach (CostItemAssemblyTableColumn column in table.GetColumns().ToList())
					{
						// Clears the key flag on every column already on the target before the
						// source columns are cloned onto the table.
						if (column.IsUniqueKey)
							column.SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.IsUniqueKey, false);

						// GetColumn is called on the source and compares case-insensitively, so a
						// target column survives only if the source has a column of the same name,
						// ignoring case.
						if (GetColumn(column.Name) == null)
							column.Delete(table, true);
					}

					foreach (CostItemAssemblyTableRow row in table.GetRows().ToList())
					{
						try
						{
							// A target row that refuses deletion is logged and left in place; the
							// source rows are still cloned alongside it.
							row.VerifyCanBeDeleted();
						}
						catch (BusinessObjectDeleteException e)
						{
							LogManager.Log(Level.Error, e);
							continue;
						}

						row.Delete(table, true);
					}

					// Both sequences are lazy factory queries on the source, so every Count()
					// below runs the query again; the columns come ordered by DisplayOrder.
					IEnumerable<CostItemAssemblyTableColumn> columns = GetColumns();
					IEnumerable<CostItemAssemblyTableRow> rows = GetRows();

					// Example: 150 rows by 10 columns is 1500 cells, which is above 1000, and 150
					// rows is above 100, so the bar shows. 90 rows by 20 columns is 1800 cells,
					// but the row count fails the second test, so no bar.
					bool showProgressBar = rows.Count() * columns.Count() > MaxNumberOfColumns && rows.Count() > 100;

					int numberOfSteps = 25;
					// Integer division: 150 rows give 6, and Step below fires at rows 25, 50 and
					// so on up to 150, which is also 6 times. With 160 rows the value is still 6,
					// so the count passed to Init equals the number of Step calls.
					int incrementSize = rows.Count() / numberOfSteps;
					int step = 0;

					// All columns are cloned onto the new table before any row is.
					foreach (CostItemAssemblyTableColumn tmpColumn in columns)
						tmpColumn.CloneTo(job, false, out childCloned, CostItemAssemblyTableColumnFactory.ColumnName.CostItemAssemblyTableUID, table);

					if (showProgressBar)
						ProgressBarDialog.Instance.Init(incrementSize, string.Format(UIContent.Reproducing, CostItemAssemblyTableRowFactory.GetFactory().HumanReadableName));

					foreach (CostItemAssemblyTableRow tmpRow in rows)
					{
						if (showProgressBar)
						{
							step++;

							if (step % numberOfSteps == 0)
								ProgressBarDialog.Instance.Step(string.Format(UIContent.Reproducing, tmpRow.GetKeyCellValue()));
						}

						// Each row is reparented to the new table through the row factory's
						// table-UID column.
						tmpRow.CloneTo(job, false, out childCloned, CostItemAssemblyTableRowFactory.ColumnNames.CostItemAssemblyTableUID, table);
					}

					if (showProgressBar)
						ProgressBarDialog.Instance.WorkCompleted();

					if (isMove)
					{
						try
						{
							// A failed delete is swallowed, so a move can leave the source table
							// in place while the copy remains.
							Delete();
						}
						catch (BusinessObjectDeleteException)
						{
						}
					}
				}

				// Returned even when cloned is false; it is whatever the base clone produced, cast
				// to a table, and it can be null.
				return table;
			}
		}

		public override UndeleteInfo GetUndeleteInfo()
		{
			// Records the columns followed by the rows, so an undelete can restore the children
			// together with the table.
			return new UndeleteInfo(this, GetColumns().OfType<BusinessObject>().Concat(GetRows()).ToArray());
		}

		protected override object[] DeleteEx(object caller)
		{
			// Rows go first, inside a batch on both the row and cell factories; only then are the
			// columns deleted. Both loops snapshot with ToList because deletion changes the query
			// result.
			using (new BatchHelper(mJob, CostItemAssemblyTableRowFactory.GetFactory(), CostItemAssemblyTableCellFactory.GetFactory()))
			{
				foreach (CostItemAssemblyTableRow row in GetRows().ToList())
					row.Delete(this, true);
			}

			using (new BatchHelper(mJob, CostItemAssemblyTableColumnFactory.GetFactory()))
			{
				foreach (CostItemAssemblyTableColumn column in GetColumns().ToList())
					column.Delete(this, true);
			}

			return null;
		}

		public override void VerifyCanBeDeleted()
		{
			base.VerifyCanBeDeleted();
		}

		#region PublicProperties

		/// <summary>
		/// This is the value GetLikeInstance matches on when it looks for counterparts in another
		/// job.
		/// </summary>
		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.Code, SqlDbType.NVarChar, CostItemAssemblyTableFactory.CodeLength,
			IsUnique = true, UniqueAppliesToLibrary = false, IsUniqueDescriptor = true, IsAllCaps = true,
			IsDisplayField = true, HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.Code)]
		public string Code
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.Code); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.Code, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.Description, SqlDbType.NVarChar, CostItemAssemblyTableFactory.DescriptionLength,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.Description)]
		public string Description
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.Description); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.Description, value); }
		}

		/// <summary>
		/// Marked as the owner column; when it is Guid.Empty the table counts as standard, as
		/// IsStandardTable shows.
		/// </summary>
		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.CostItemAssemblyUID, SqlDbType.UniqueIdentifier, 16,
			FactoryName = CostItemAssemblyFactory.FactoryName, IsOwner = true)]
		public Guid CostItemAssemblyUID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.CostItemAssemblyUID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.CostItemAssemblyUID, ConvertGuid(value)); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.ResourceFileUID, SqlDbType.UniqueIdentifier, 16, FactoryName = ResourceFileFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.ResourceFileUID)]
		public Guid ResourceFileUID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.ResourceFileUID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.ResourceFileUID, ConvertGuid(value)); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.OrganizationalCategoryUID, SqlDbType.UniqueIdentifier, 16, FactoryName = OrganizationalCategoryFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.OrganizationalCategoryUID)]
		public Guid OrganizationalCategoryUID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.OrganizationalCategoryUID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.OrganizationalCategoryUID, ConvertGuid(value)); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.GeographicAreaUID, SqlDbType.UniqueIdentifier, 16, FactoryName = GeographicAreaFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.GeographicAreaUID)]
		public Guid GeographicAreaUID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.GeographicAreaUID); }
			set { SetSafeDbGuidDirect(CostItemAssemblyTableFactory.ColumnNames.GeographicAreaUID, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.WageZoneUID, SqlDbType.UniqueIdentifier, 16, FactoryName = WageZoneFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.WageZoneUID)]
		public Guid WageZoneUID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.WageZoneUID); }
			set { SetSafeDbGuidDirect(CostItemAssemblyTableFactory.ColumnNames.WageZoneUID, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserTag1UID, SqlDbType.UniqueIdentifier, 16,
			FactoryName = UserTagFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserTag1UID)]
		public Guid UserTag1UID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.UserTag1UID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserTag1UID, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserTag2UID, SqlDbType.UniqueIdentifier, 16,
			FactoryName = UserTagFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserTag2UID)]
		public Guid UserTag2UID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.UserTag2UID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserTag2UID, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserTag3UID, SqlDbType.UniqueIdentifier, 16,
			FactoryName = UserTagFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserTag3UID)]
		public Guid UserTag3UID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.UserTag3UID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserTag3UID, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserTag4UID, SqlDbType.UniqueIdentifier, 16,
			FactoryName = UserTagFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserTag4UID, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag4UID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.UserTag4UID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserTag4UID, ConvertGuid(value)); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserTag5UID, SqlDbType.UniqueIdentifier, 16,
			FactoryName = UserTagFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserTag5UID, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag5UID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.UserTag5UID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserTag5UID, ConvertGuid(value)); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserTag6UID, SqlDbType.UniqueIdentifier, 16,
			FactoryName = UserTagFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserTag6UID, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag6UID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.UserTag6UID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserTag6UID, ConvertGuid(value)); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserTag7UID, SqlDbType.UniqueIdentifier, 16,
			FactoryName = UserTagFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserTag7UID, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag7UID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.UserTag7UID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserTag7UID, ConvertGuid(value)); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserTag8UID, SqlDbType.UniqueIdentifier, 16,
			FactoryName = UserTagFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserTag8UID, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag8UID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.UserTag8UID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserTag8UID, ConvertGuid(value)); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserTag9UID, SqlDbType.UniqueIdentifier, 16,
			FactoryName = UserTagFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserTag9UID, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag9UID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.UserTag9UID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserTag9UID, ConvertGuid(value)); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserTag10UID, SqlDbType.UniqueIdentifier, 16,
			FactoryName = UserTagFactory.FactoryName,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserTag10UID, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag10UID
		{
			get { return GetColumnGuid(CostItemAssemblyTableFactory.ColumnNames.UserTag10UID); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserTag10UID, ConvertGuid(value)); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserDefined1, SqlDbType.NVarChar, CostItemAssemblyTableFactory.UserDefinedLength,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserDefined1, IsDisplayedInLookUpEdit = false, IsHyperlinkingAllowed = true)]
		public string UserDefined1
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.UserDefined1); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserDefined1, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserDefined2, SqlDbType.NVarChar, CostItemAssemblyTableFactory.UserDefinedLength,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserDefined2, IsDisplayedInLookUpEdit = false, IsHyperlinkingAllowed = true)]
		public string UserDefined2
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.UserDefined2); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserDefined2, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserDefined3, SqlDbType.NVarChar, CostItemAssemblyTableFactory.UserDefinedLength,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserDefined3, IsDisplayedInLookUpEdit = false, IsHyperlinkingAllowed = true)]
		public string UserDefined3
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.UserDefined3); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserDefined3, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserDefined4, SqlDbType.NVarChar, CostItemAssemblyTableFactory.UserDefinedLength,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserDefined4, IsDisplayedInLookUpEdit = false, IsHyperlinkingAllowed = true)]
		public string UserDefined4
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.UserDefined4); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserDefined4, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserDefined5, SqlDbType.NVarChar, CostItemAssemblyTableFactory.UserDefinedLength,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserDefined5, IsDisplayedInLookUpEdit = false, IsHyperlinkingAllowed = true)]
		public string UserDefined5
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.UserDefined5); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserDefined5, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserDefined6, SqlDbType.NVarChar, CostItemAssemblyTableFactory.UserDefinedLength,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserDefined6, IsDisplayedInLookUpEdit = false, IsHyperlinkingAllowed = true)]
		public string UserDefined6
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.UserDefined6); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserDefined6, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserDefined7, SqlDbType.NVarChar, CostItemAssemblyTableFactory.UserDefinedLength,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserDefined7, IsDisplayedInLookUpEdit = false, IsHyperlinkingAllowed = true)]
		public string UserDefined7
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.UserDefined7); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserDefined7, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserDefined8, SqlDbType.NVarChar, CostItemAssemblyTableFactory.UserDefinedLength,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserDefined8, IsDisplayedInLookUpEdit = false, IsHyperlinkingAllowed = true)]
		public string UserDefined8
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.UserDefined8); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserDefined8, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserDefined9, SqlDbType.NVarChar, CostItemAssemblyTableFactory.UserDefinedLength,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserDefined9, IsDisplayedInLookUpEdit = false, IsHyperlinkingAllowed = true)]
		public string UserDefined9
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.UserDefined9); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserDefined9, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.UserDefined10, SqlDbType.NVarChar, CostItemAssemblyTableFactory.UserDefinedLength,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.UserDefined10, IsDisplayedInLookUpEdit = false, IsHyperlinkingAllowed = true)]
		public string UserDefined10
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.UserDefined10); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.UserDefined10, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.Notes, SqlDbType.NVarChar, BusinessObjectFactory.NotesLength,
			HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.Notes, IsDisplayedInLookUpEdit = false)]
		public string Notes
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.Notes); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.Notes, value); }
		}

		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.LastChangedBy, SqlDbType.NVarChar, 50,
			IsReadOnly = true, HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.LastChangedBy)]
		public string LastChangedBy
		{
			get { return GetColumnString(CostItemAssemblyTableFactory.ColumnNames.LastChangedBy); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.LastChangedBy, value); }
		}

		/// <summary>
		/// Stored in UTC; a value of Kind Unspecified is treated as local time by ToUniversalTime
		/// before conversion.
		/// </summary>
		[DatabaseColumn(CostItemAssemblyTableFactory.ColumnNames.LastChanged, SqlDbType.DateTime, 8,
			IsReadOnly = true, IsDateDefaultNow = true, HumanReadableIndex = CostItemAssemblyTableFactory.ColumnIndexes.LastChanged)]
		public DateTime LastChanged
		{
			get { return GetColumnDateTime(CostItemAssemblyTableFactory.ColumnNames.LastChanged); }
			set { SetColumnValueDirect(CostItemAssemblyTableFactory.ColumnNames.LastChanged, value.ToUniversalTime()); }
		}

		#endregion

		public CostItemAssembly GetCostItemAssembly()
		{
			// Looks the owner up in this table's own job, not in any target job.
			return CostItemAssemblyFactory.GetFactory().GetCostItemAssembly(mJob, CostItemAssemblyUID);
		}

		/// <summary>
		/// Returns null for a null key. While the cache is active its answer is final, even a miss.
		/// Otherwise the rows are scanned with object.Equals, so the key must have the same runtime
		/// type as the cell value: a boxed int 5 does not equal a boxed long 5.
		/// </summary>
		public CostItemAssemblyTableRow GetRowByKey(object keyValue)
		{
			if (keyValue == null)
				return null;

			CostItemAssemblyTableRow row;

			if (GetCachedRowByKeyValue(keyValue, out row))
				return row;

			return GetRows().FirstOrDefault(x => keyValue.Equals(x.GetKeyCellValue()));
		}

		public IEnumerable<CostItemAssemblyTableRow> GetRows()
		{
			// No ordering is applied, so rows come back in whatever order the factory returns
			// them.
			return CostItemAssemblyTableRowFactory.GetFactory().GetBusinessObjects(mJob, CostItemAssemblyTableRowFactory.ColumnNames.CostItemAssemblyTableUID, UID).OfType<CostItemAssemblyTableRow>();
		}

		public IEnumerable<CostItemAssemblyTableColumn> GetColumns()
		{
			// Sorted by DisplayOrder; this order decides the order in which CloneTo clones the
			// columns.
			return CostItemAssemblyTableColumnFactory.GetFactory().GetBusinessObjects(mJob, CostItemAssemblyTableColumnFactory.ColumnName.CostItemAssemblyTableUID, UID).OfType<CostItemAssemblyTableColumn>().OrderBy(x => x.DisplayOrder);
		}

		/// <summary>
		/// The name match ignores case on both paths: the cache path upper-cases the name, and the
		/// fallback path compares with ignoreCase true.
		/// </summary>
		public CostItemAssemblyTableColumn GetColumn(string name)
		{
			CostItemAssemblyTableColumn column;

			if (GetCachedColumnByName(name, out column))
				return column;
				
			return CostItemAssemblyTableColumnFactory.GetFactory().GetBusinessObjects(mJob, CostItemAssemblyTableColumnFactory.ColumnName.CostItemAssemblyTableUID, UID).OfType<CostItemAssemblyTableColumn>().FirstOrDefault(x => String.Compare(name, x.Name, true) == 0 );
		}

		public CostItemAssemblyTableColumn GetKeyColumn()
		{
			CostItemAssemblyTableColumn column;
			
			if (GetCachedKeyColumn(out column))
				return column;

			// Returns the first column flagged as the unique key, or null when no column carries
			// the flag.
			return CostItemAssemblyTableColumnFactory.GetFactory().GetBusinessObjects(mJob, CostItemAssemblyTableColumnFactory.ColumnName.CostItemAssemblyTableUID, UID).OfType<CostItemAssemblyTableColumn>().FirstOrDefault(x => x.IsUniqueKey == true);
		}

		public int GetRowCount()
		{
			// Asks the row factory for a count instead of enumerating GetRows.
			return CostItemAssemblyTableRowFactory.GetFactory().GetBusinessObjectsCount(mJob, CostItemAssemblyTableRowFactory.ColumnNames.CostItemAssemblyTableUID, UID);
		}

		public bool IsStandardTable
		{
			get { return CostItemAssemblyUID == Guid.Empty; }
		}

		#region Evaluation Engine Caching

		/// <summary>
		/// These are static and shared by every table and every job, keyed by table instance; null
		/// means caching is off. Each table's entry is built on its first lookup and then kept, so
		/// rows or columns changed afterwards are not seen until the caches are initialized again.
		/// </summary>
		private static Dictionary<CostItemAssemblyTable, Dictionary<object, CostItemAssemblyTableRow>> mCachedRowsByKeyValues;
		private static Dictionary<CostItemAssemblyTable, CostItemAssemblyTableColumn> mCachedKeyColumns;
		private static Dictionary<CostItemAssemblyTable, Dictionary<string, CostItemAssemblyTableColumn>> mCachedColumnsByName;

		internal static void InitializeEvaluationCaches()
		{
			// Replaces any existing caches with empty ones, which drops all earlier entries.
			mCachedColumnsByName = new Dictionary<CostItemAssemblyTable, Dictionary<string, CostItemAssemblyTableColumn>>();
			mCachedKeyColumns = new Dictionary<CostItemAssemblyTable, CostItemAssemblyTableColumn>();
			mCachedRowsByKeyValues = new Dictionary<CostItemAssemblyTable, Dictionary<object, CostItemAssemblyTableRow>>();
		}

		internal static void DisposeEvaluationCaches()
		{
			// Setting the caches to null makes every cached lookup return false, so callers fall
			// back to querying the factories.
			mCachedColumnsByName = null;
			mCachedKeyColumns = null;
			mCachedRowsByKeyValues = null;
		}

		private bool GetCachedRowByKeyValue(object keyValue, out CostItemAssemblyTableRow row)
		{
			row = null;

			// A false result tells the caller to query directly. The cache is used only when it is
			// initialized and the call is on the business-object request thread.
			if (mCachedRowsByKeyValues == null || !BusinessObjectRequestProcessor.IsBusinessObjectThread)
				return false;

			Dictionary<object, CostItemAssemblyTableRow> cachedRowsByKeyValue;

			if (!mCachedRowsByKeyValues.TryGetValue(this, out cachedRowsByKeyValue))
			{
				// ToDictionary throws if two rows have equal key cell values or if a key value is
				// null.
				cachedRowsByKeyValue = GetRows().ToDictionary(x => x.GetKeyCellValue(), x => x);
				mCachedRowsByKeyValues.Add(this, cachedRowsByKeyValue);
			}

			cachedRowsByKeyValue.TryGetValue(keyValue, out row);

			// Returns true even when the key is absent; the null row is then the final answer.
			return true;
		}

		private bool GetCachedColumnByName(string name, out CostItemAssemblyTableColumn column)
		{
			column = null;

			if (mCachedColumnsByName == null || !BusinessObjectRequestProcessor.IsBusinessObjectThread)
				return false;

			Dictionary<string, CostItemAssemblyTableColumn> cachedColumnsByName;

			if (!mCachedColumnsByName.TryGetValue(this, out cachedColumnsByName))
			{
				// Names are upper-cased so lookups ignore case; two columns whose names differ
				// only in case make ToDictionary throw.
				cachedColumnsByName = CostItemAssemblyTableColumnFactory.GetFactory().GetBusinessObjects(mJob, CostItemAssemblyTableColumnFactory.ColumnName.CostItemAssemblyTableUID, UID).OfType<CostItemAssemblyTableColumn>().ToDictionary(x => x.Name.ToUpper(), x => x);
				mCachedColumnsByName.Add(this, cachedColumnsByName);
			}

			cachedColumnsByName.TryGetValue(name.ToUpper(), out column);

			return true;
		}

		private bool GetCachedKeyColumn(out CostItemAssemblyTableColumn column)
		{
			column = null;

			if (mCachedKeyColumns == null || !BusinessObjectRequestProcessor.IsBusinessObjectThread)
				return false;

			if (!mCachedKeyColumns.TryGetValue(this, out column))
			{
				column = CostItemAssemblyTableColumnFactory.GetFactory().GetBusinessObjects(mJob, CostItemAssemblyTableColumnFactory.ColumnName.CostItemAssemblyTableUID, UID).OfType<CostItemAssemblyTableColumn>().FirstOrDefault(x => x.IsUniqueKey == true);
				// A null result is cached too, so a table without a key column is not queried
				// again.
				mCachedKeyColumns.Add(this, column);
			}

			return true;
		}

		#endregion

		#region ICostItemAssemblyComponent Members

		CostItemAssemblyTable ICostItemAssemblyTableComponent.GetTable()
		{
			return this;
		}

		#endregion

		#region IFilterable Members

		FilterableObjectTypes IFilterable.ResourceType
		{
			// Only standard tables report a filterable type; tables owned by an assembly report
			// Unknown.
			get { return IsStandardTable ? FilterableObjectTypes.CostItemAssemblyTable : FilterableObjectTypes.Unknown; }
		}

		Guid IFilterable.GetColumnGuid(string columnName)
		{
			// Exposes the base column reader through the interface unchanged.
			return GetColumnGuid(columnName);
		}

		#endregion
	}
}
