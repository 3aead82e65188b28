/*
 * Singleton factory that creates, validates, orders and restores the columns of assembly tables.
 * Columns are only ever created under a parent table through CreateCostItemAssemblyTableColumn:
 * default creation and insertion return nothing, and grid-driven creation in
 * PreCreateBusinessObjects is aborted unless a parent table is found and the per-type column limit
 * allows it. Any batch begun or ended on this factory is also begun or ended on the cell factory,
 * so cell writes share the column's batch. Restoring deleted columns recreates each under its
 * still-existing table, copies the stored values back, rebuilds its cells against rows that still
 * exist, and returns a map from old to new column UIDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.XtraGrid.Columns;
using TalvoNix.CostItemServices.Parametric.GUI;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using Action = TalvoNix.SecurityServices.Action;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.Parametric
{
	/// <summary>
	/// Represents the factory for <see cref="CostItemAssemblyTableColumn"/>.
	/// </summary>
	public partial class CostItemAssemblyTableColumnFactory : BusinessObjectFactory
	{
		#region Fields

		/// <summary>
		/// The only instance, because the constructor is private; Initialize registers it with the
		/// base factory and GetFactory hands out this same object.
		/// </summary>
		private static readonly CostItemAssemblyTableColumnFactory mInstance = new CostItemAssemblyTableColumnFactory();

		#endregion

		#region Constructors

		private CostItemAssemblyTableColumnFactory()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Initializes the factory type.
		/// </summary>
		public static void Initialize()
		{
			// Register myself with my ancestor.
			mInstance.Init(new CostItemAssemblyTableColumn(), "CostItemAssemblyTableColumns");

			// The array alternates stored enum names with their localized display text, pairing
			// Numeric and Text each with its UI string.
			mInstance.AddLocalizedColumnValues(
				CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeText,
				new string[]
				{
					CostItemAssemblyTableColumn.ColumnType.Numeric.ToString(),
					UIContent.CostItemAssemblyTableColumnTypeNumeric,
					CostItemAssemblyTableColumn.ColumnType.Text.ToString(),
					UIContent.CostItemAssemblyTableColumnTypeText});
		}

		protected override void PostInit()
		{
			// Unpins the Name column so that it scrolls with the other grid columns instead of
			// staying fixed at an edge.
			ColumnInfo infoName = GetColumnInfo(CostItemAssemblyTableColumnFactory.ColumnName.Name);
			infoName.mFixed = FixedStyle.None;
		}

		/// <summary>
		/// Returns the static (singleton) instance of this type. 
		/// </summary>
		/// <returns>The static (singleton) instance of this type.</returns>
		public static CostItemAssemblyTableColumnFactory GetFactory()
		{
			return mInstance;
		}

		public override Type GetRegisterDialogType()
		{
			return typeof(StandardRegisterDialog);
		}

		// See CostItemAssemblyTableRecordDialog 
		public override Type GetRegisterDialogTypeForEditing()
		{
			// Editing uses the table record dialog, while browsing uses the standard register
			// dialog returned above.
			return typeof(CostItemAssemblyTableRecordDialog);
		}

		protected override void BeginBatchOperationEx(Job job)
		{
			// Starting a batch here also starts one on the cell factory, and EndBatchOperationEx
			// ends it the same way, so cell changes made during column work are grouped together
			// with the column changes.
			CostItemAssemblyTableCellFactory.GetFactory().BeginBatchOperation(job);
		}

		protected override void EndBatchOperationEx(Job job)
		{
			CostItemAssemblyTableCellFactory.GetFactory().EndBatchOperation(job);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Table columns can only be created as children of tables.
			return null;
		}

		/// <summary>
		/// Creates a new assembly table column.
		/// </summary>
		/// <param name="job">The job.</param>
		/// <param name="table">The parent table.</param>
		/// <returns>The new table column.</returns>
		public CostItemAssemblyTableColumn CreateCostItemAssemblyTableColumn(Job job, CostItemAssemblyTable table)
		{
			// No get command is passed, and CreateCommand.IsAlwaysCreateNew is true, so every call
			// builds a new column instead of reusing an existing one.
			return (CostItemAssemblyTableColumn)base.CreateBusinessObject(
				job,
				new CreateCommand(job, table),
				null);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new CostItemAssemblyTableColumn(job, columnValues, this);
		}

		/// <summary>
		/// Gets an existing assembly table column.
		/// </summary>
		/// <param name="job">The job.</param>
		/// <param name="UID">The UID of the column.</param>
		/// <returns>The table column, if found, otherwise null.</returns>
		public CostItemAssemblyTableColumn GetCostItemAssemblyTableColumn(Job job, Guid UID)
		{
			return (CostItemAssemblyTableColumn)base.GetBusinessObject(job, UID);
		}

		protected override object[] GetPredefinedValuesInternal(string columnName)
		{
			if (columnName == CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeText)
			{
				// Only the enum names are stored; their display text comes from the pairs
				// registered in Initialize.
				object[] values =
					new string[]
					{
						// Will be translated on demand when requested.
						CostItemAssemblyTableColumn.ColumnType.Numeric.ToString(),
						CostItemAssemblyTableColumn.ColumnType.Text.ToString()
					};
				return values;
			}
			else
			{
				return base.GetPredefinedValuesInternal(columnName);
			}
		}

		protected override void VerifyIsActionVisible(Action action, bool isDetail, InterfaceFlags chosenInterface, ref bool isVisible)
		{
			// Hides the New and Open edit actions; for every other action isVisible is left as the
			// caller set it.
			if (action.Identifier == TalvoNixActionIdentifierConstants.EDIT_NEW || action.Identifier == TalvoNixActionIdentifierConstants.EDIT_OPEN)
			{
				isVisible = false;
			}
		}

		protected override List<BusinessObject> PreCreateBusinessObjects(Job job, ArrayList defaultParents, string columnName, ref object proposedValue, out bool aborted)
		{
			// Creation starts out aborted and is allowed only once a parent table is found and the
			// type limit check passes.
			aborted = true;

			// New columns never propose being a unique key or a sort column.
			if (columnName == CostItemAssemblyTableColumnFactory.ColumnName.IsUniqueKey || columnName == CostItemAssemblyTableColumnFactory.ColumnName.IsSort)
			{
				proposedValue = false;
			}
			if (defaultParents != null)
			{
				CostItemAssemblyTable table = defaultParents.OfType<CostItemAssemblyTable>().FirstOrDefault();
				if (table != null)
				{
					// Numeric is chosen unless the column being set is ColumnTypeText and the
					// proposed value is exactly "Text"; for example, "Numeric", null or any other
					// column name all count against the Numeric limit.
					CostItemAssemblyTableColumn.ColumnType type = CostItemAssemblyTableColumn.ColumnType.Numeric;
					string value = proposedValue as string;
					if (columnName == CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeText)
					{
						if (string.Equals(CostItemAssemblyTableColumn.ColumnType.Text.ToString(), value))
						{
							type = CostItemAssemblyTableColumn.ColumnType.Text;
						}
					}
					if (ValidateAddColumnType(table, type))
					{
						aborted = false;
					}
				}

				// The variable-name check runs only after the type check has passed, and it can
				// set aborted back to true.
				if (!aborted && columnName == CostItemAssemblyTableColumnFactory.ColumnName.Name)
				{
					CostItemAssemblyFactory.ValidateVariableNameForCreation(proposedValue as string, GetColumnInfo(columnName), ref aborted);
				}
			}
			return null;
		}

		/// <summary>
		/// Counts the table's columns whose ColumnTypeID equals the requested type and allows the
		/// add while that count is below 1000. For example, a table with 1000 numeric columns and 3
		/// text columns refuses a numeric column but accepts a text one. When the limit is hit, the
		/// error is shown only if user interaction is allowed; otherwise the method just returns
		/// false.
		/// </summary>
		internal bool ValidateAddColumnType(CostItemAssemblyTable table, CostItemAssemblyTableColumn.ColumnType columnType)
		{
			bool canAdd = false;
			List<CostItemAssemblyTableColumn> columns = table.GetColumns().ToList();
			int count = columns.Count(x => x.ColumnTypeID == (int)columnType);
			int numColumns = 1000;
			if (count < numColumns)
			{
				canAdd = true;
			}
			else
			{
				if (UIHelper.IsUserInteractionAllowed)
				{
					string message = string.Format(UIContent.CostItemAssemblyTableColumnErrorMaximumColumns, UIContent.ReadableNameCostItemAssemblyTable, numColumns, UIContent.CostItemAssemblyTableColumnTypeText, UIContent.CostItemAssemblyTableColumnTypeNumeric, UIContent.HumanReadableNameCostItemAssemblyTableColumnFactory);
					ErrorHandler.Instance.ShowError(message, null);
				}
			}
			return canAdd;
		}

		/// <summary>
		/// Numbers the columns 1, 2, 3, … in the order they are enumerated, inside one batch on the
		/// first column's job. An empty sequence writes nothing and opens no batch.
		/// </summary>
		internal void UpdateDisplayOrders(IEnumerable<CostItemAssemblyTableColumn> orderedColumns)
		{
			if (orderedColumns.Any())
			{
				int number = 0;
				using (new BatchHelper(orderedColumns.First().JobAttachedTo, this))
				{
					foreach (CostItemAssemblyTableColumn column in orderedColumns)
					{
						column.SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.DisplayOrder, ++number);
					}
				}
			}
		}

		protected override bool IsRestorableColumn(ColumnInfo columnInfo)
		{
			// ColumnTypeText is left out of the values that are copied back when an object is
			// restored.
			return base.IsRestorableColumn(columnInfo) && columnInfo.mColumnName != CostItemAssemblyTableColumnFactory.ColumnName.ColumnTypeText;
		}

		protected override void RestoreDeletedObjects(ArrayList undeleteInfos)
		{
			// The old-to-new UID mapping is not needed here and is discarded.
			RestoreDeletedObjectsInternal(undeleteInfos.OfType<UndeleteInfo>());
		}

		internal Dictionary<Guid, Guid> RestoreDeletedObjectsInternal(IEnumerable<UndeleteInfo> undeleteInfos)
		{
			var mapping = new Dictionary<Guid, Guid>();
			if (undeleteInfos.Any())
			{
				Job job = undeleteInfos.FirstOrDefault().Job;
				// Opens one batch across columns and cells, with this factory's constraints
				// disabled while the columns are recreated.
				using (var batch = new BatchHelper(job, true, this, CostItemAssemblyTableCellFactory.GetFactory()))
				{
					batch.DisableConstraints(this);
					batch.BeginBatchOperation();
					foreach (UndeleteInfo undeleteInfo in undeleteInfos)
					{
						// The parent table UID is read from the raw stored values. If that table
						// no longer exists, the column and all of its cells are skipped and left
						// out of the mapping.
						var tableUID = (Guid)((object[])undeleteInfo.ColumnValues)[GetColumnInfo("CostItemAssemblyTableUID").mColumnIndex];
						var table = CostItemAssemblyTableFactory.GetFactory().GetCostItemAssemblyTable(job, tableUID);
						if (table == null)
						{
							if (UIHelper.IsUserInteractionAllowed)
							{
								ErrorHandler.Instance.ShowError(UIContent.CostItemAssemblyTableColumnErrorCannotRestoreTableMissing, null);
							}

							continue;
						}
						// The recreated column gets a fresh UID, so the original UID is recorded
						// against it in the mapping below.
						CostItemAssemblyTableColumn columnNew = CreateCostItemAssemblyTableColumn(job, table);

						RestoreDeletedObjectCore(columnNew, undeleteInfo, false);

						var originalUID = (Guid)undeleteInfo.GetColumnValue(mKeyColumnIndex);
						// Dictionary.Add throws if the same original UID occurs twice in
						// undeleteInfos.
						mapping.Add(originalUID, columnNew.UID);

						// This index locates the row UID inside each stored cell value array.
						int cellColumnIndex = CostItemAssemblyTableCellFactory.GetFactory().GetColumnInfo("CostItemAssemblyTableRowUID").mColumnIndex;
						foreach (UndeleteInfo cellUndeleteInfo in undeleteInfo.ChildUndeleteInfos)
						{
							var rowUID = (Guid)((object[])cellUndeleteInfo.ColumnValues)[cellColumnIndex];
							var row = CostItemAssemblyTableRowFactory.GetFactory().GetCostItemAssemblyTableRow(job, rowUID);
							// Cells whose row no longer exists are dropped without a message.
							if (row != null)
							{
								CostItemAssemblyTableCell cell = CostItemAssemblyTableCellFactory.GetFactory().CreateCostItemAssemblyTableCell(job, row, columnNew);
								CostItemAssemblyTableCellFactory.GetFactory().RestoreDeletedObjectCore(cell, cellUndeleteInfo, true);
							}
						}
					}
				}
			}
			return mapping;
		}

		public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			// Columns can never be pasted or inserted on their own; they only come along with
			// their table.
			return InsertActionFlags.None;
		}

		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			// Unsupported. Table columns can only be created as children of tables.
			return new ArrayList();
		}

		public override bool HasSecurityFields
		{
			get { return true; }
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "18.1.0.1"))
			{
				// Set IsVisible to true for all columns. In older versions, it was always stored as 1.
				foreach (DataRow row in table.Rows)
				{
					row["IsVisible"] = true;
				}
			}
		}
		#endregion

		/// <summary>
		/// Carries the job and the parent table into the column constructor; because
		/// IsAlwaysCreateNew is true, the base factory always creates a new object and never looks
		/// one up.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			public CreateCommand(Job job, CostItemAssemblyTable table)
			{
				mJob = job;
				mTable = table;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new CostItemAssemblyTableColumn(mJob, mTable, (CostItemAssemblyTableColumnFactory)factory);
			}

			public override bool IsAlwaysCreateNew
			{
				get { return true; }
			}

			private Job mJob;
			private CostItemAssemblyTable mTable;
		}
	}
}
