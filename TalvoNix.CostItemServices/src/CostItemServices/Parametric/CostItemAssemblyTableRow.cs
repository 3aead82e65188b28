/*
 * Models one row of a parametric assembly table as a business object. The one database column it
 * declares links the row to its owning table, and its values live in separate cell objects fetched
 * by row and column. Indexed numeric and text accessors map a column position to a cell: writes
 * create the cell when it is missing, and reads fall back to a default value. The key column's
 * cell identifies a row. It gets a unique default on creation, is made unique again after cloning
 * or restore, and is used to find the matching row in a cloned table. The factory creates rows,
 * runs cell batches inside row batches, restores deleted rows together with their cells, and
 * applies pasted blocks of values as request work that records an undo ledger.
 */
namespace TalvoNix.CostItemServices.Parametric
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using TalvoNix.JobServices;
	using TalvoNix.SecurityServices;
	using Action = TalvoNix.SecurityServices.Action;
	using TalvoNix.UserInterface;
	using TalvoNix.CostItemServices.Parametric.GUI;

	[Serializable]
	public class CostItemAssemblyTableRow :
		BusinessObject,
		ICostItemAssemblyTableComponent,
		ICostItemAssemblyComponent
	{
		/// <summary>
		/// Used by the factory's Initialize as the prototype instance.
		/// </summary>
		protected internal CostItemAssemblyTableRow()
		{
		}

		/// <summary>
		/// Creates a new row for the given table. The table UID is set here so that any later call
		/// to GetTable, such as the one in key-default population, can resolve the owner.
		/// </summary>
		protected internal CostItemAssemblyTableRow(Job job, CostItemAssemblyTable table, CostItemAssemblyTableRowFactory factory)
			: base(job, factory)
		{
			SetColumnValueDirect("CostItemAssemblyTableUID", table.UID);
		}

		/// <summary>
		/// Rebuilds an already stored row from its column values; CreateExistingBusinessObject
		/// calls this.
		/// </summary>
		protected internal CostItemAssemblyTableRow(Job job, object[] columnValues, CostItemAssemblyTableRowFactory factory)
			: base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// When the factory supplies default parents, the first one is cast to
		/// CostItemAssemblyTable, so any other parent type makes the cast throw.
		/// </summary>
		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();

			if (mFactory.DefaultParentBusinessObjects != null)
			{
				this.SetColumnValueDirect("CostItemAssemblyTableUID", ((CostItemAssemblyTable)mFactory.DefaultParentBusinessObjects[0]).UID);
				// This must follow the table UID assignment, because key-default population
				// resolves the table through that UID.
				this.PopulateUniqueCellDefaultValue();
			}
		}

		/// <summary>
		/// Does nothing when the table has no key column. Otherwise it writes a generated unique
		/// default into the key cell, using NumericValue or TextValue according to the column type
		/// and creating the cell first if needed.
		/// </summary>
		internal void PopulateUniqueCellDefaultValue()
		{
			var keyColumn = this.GetTable().GetKeyColumn();
			if (keyColumn != null)
			{
				var keyCell = this.GetOrCreateCell(keyColumn);
				if (keyColumn.IsNumericColumn)
				{
					keyCell.SetColumnValueDirect("NumericValue", keyCell.GetDefaultUniqueNumericValue());
				}
				else
				{
					keyCell.SetColumnValueDirect("TextValue", keyCell.GetDefaultUniqueTextValue());
				}
			}
		}

		/// <summary>
		/// A missing key cell yields 0 for a numeric key and an empty string between the quotes for
		/// a text key.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} '{1}'", this.ReadableName, this.GetKeyCellValue());
		}

		/// <summary>
		/// Finds the counterpart of this row in a cloned table by matching key values. It returns
		/// null when no counterpart table exists or no row there has this key.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			var assemblyTable = parent as CostItemAssemblyTable;
			// When no parent is passed, the code falls back to the table cloned earlier in the
			// current clone batch, if the factory recorded one.
			if (parent == null)
			{
				BusinessObject cloneParent = null;
				CostItemAssemblyTableFactory.GetFactory().GetObjectsClonedInBatch(job)?.TryGetValue(this.GetTable(), out cloneParent);
				assemblyTable = cloneParent as CostItemAssemblyTable;
			}

			CostItemAssemblyTableRow like = null;
			var assemblyTableLike = (CostItemAssemblyTable)this.GetTable().GetLikeInstance(job, assemblyTable?.GetCostItemAssembly());
			if (assemblyTableLike != null)
			{
				like = assemblyTableLike.GetRowByKey(this.GetKeyCellValue());
			}

			return like;
		}

		/// <summary>
		/// The base class clones the row record, and the cells are then cloned one by one. The row
		/// and cell factories are both batched for the duration.
		/// </summary>
		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
		{
			using (new BatchHelper(mJob, CostItemAssemblyTableRowFactory.GetFactory(), CostItemAssemblyTableCellFactory.GetFactory()))
			{
				var clone = (CostItemAssemblyTableRow)base.CloneTo(job, isMove, out cloned, parentColumnName, newParent);

				if (clone != null)
				{
					var oldColumns = this.GetTable().GetColumns().ToArray();
					bool cellCloned;
					var newColumns = clone.GetTable().GetColumns().ToArray();

					foreach (var oldColumn in oldColumns)
					{
						var oldCell = this.GetCell(oldColumn);
						if (oldCell != null)
						{
							// Columns are matched by name, so a cell whose column name is absent
							// from the target table is not copied.
							var newColumn = newColumns.FirstOrDefault(x => x.Name == oldColumn.Name);
							if (newColumn != null)
							{
								var newCell = (CostItemAssemblyTableCell)oldCell.CloneTo(job, isMove, out cellCloned, "CostItemAssemblyTableRowUID", clone);

								// The cloned cell is pointed at the target table's column, because
								// it was cloned against the source column.
								newCell.CostItemAssemblyTableColumnUID = newColumn.UID;
								if (newColumn.IsUniqueKey)
								{
									// The target table may already contain the copied key value,
									// so key cells are regenerated to stay unique.
									newCell.MakeCellValueUnique();
								}
							}
						}
					}
				}

				return clone;
			}
		}

		/// <summary>
		/// Stores the row's cells as children so that RestoreDeletedObjects can rebuild them.
		/// </summary>
		public override UndeleteInfo GetUndeleteInfo()
		{
			return new UndeleteInfo(this, this.GetCells().ToArray());
		}

		public override void VerifyCanBeDeleted()
		{
			// Hands the employment input table name to the base delete check.
			base.VerifyCanBeDeleted(new string[] { CostItemAssemblyEmploymentInputFactory.GetFactory().TableName });
		}

		/// <summary>
		/// Deletes the row's cells in one batch, then detaches any employment inputs that
		/// referenced this row instead of deleting them. It returns null.
		/// </summary>
		protected override object[] DeleteEx(object caller)
		{
			using (new BatchHelper(mJob, CostItemAssemblyTableCellFactory.GetFactory()))
			{
				// The cell list is copied before the loop, because deleting cells while
				// enumerating the live query would change what is being enumerated.
				foreach (var cell in this.GetCells().ToList())
				{
					cell.Delete(this, true);
				}
			}

			var employmentInputs = CostItemAssemblyEmploymentInputFactory.GetFactory().GetBusinessObjects(
				mJob,
				"TableRowUID",
				this.UID).OfType<CostItemAssemblyEmploymentInput>().ToArray();

			if (employmentInputs.Any())
			{
				using (new BatchHelper(mJob, CostItemAssemblyEmploymentInputFactory.GetFactory()))
				{
					foreach (var employmentInput in employmentInputs)
					{
						// Guid.Empty clears the reference to the deleted row.
						employmentInput.TableRowUID = Guid.Empty;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Forwards the security stamp to the owning table and does not call the base
		/// implementation. Nothing happens when the table cannot be resolved.
		/// </summary>
		public override void UpdateSecurityFields(string userName, DateTime time)
		{
			this.GetTable()?.UpdateSecurityFields(userName, time);
		}

		[DatabaseColumn("CostItemAssemblyTableUID", SqlDbType.UniqueIdentifier, 16, IsOwner = true, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyTableFactory")]
		public Guid CostItemAssemblyTableUID
		{
			get { return this.GetColumnGuid("CostItemAssemblyTableUID"); }
			set { this.SetColumnValueDirect("CostItemAssemblyTableUID", ConvertGuid(value)); }
		}

		/// <summary>
		/// Prefix of a virtual indexed column with up to 1000 indices. It is not a database column,
		/// so values are read and written through cells.
		/// </summary>
		internal const string ColumnPrefixNumeric = "_NumericValue@";

		[DatabaseColumn(ColumnPrefixNumeric, SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = 1000, HumanReadableIndex = 1, IsDisplayedInLookUpEdit = false,
			DecimalPrecision = DecimalPrecision.Calculated, FieldFormat = FieldFormat.None)]
		public double GetNumericValue(int index)
		{
			var cell = this.GetCell(index);
			if (cell != null)
			{
				return cell.NumericValue;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Creates the cell when it is missing. An index with no matching column is ignored
		/// silently, because GetOrCreateCell then returns null.
		/// </summary>
		public void SetNumericValue(int index, double value)
		{
			var cell = this.GetOrCreateCell(index);
			if (cell != null)
			{
				cell.NumericValue = value;
			}
		}

		internal const string ColumnPrefixText = "_TextValue@";

		[DatabaseColumn(ColumnPrefixText, SqlDbType.NVarChar, 100, IsDatabaseColumn = false, NumberOfIndices = 1000, HumanReadableIndex = 2, IsDisplayedInLookUpEdit = false)]
		public string GetTextValue(int index)
		{
			var cell = this.GetCell(index);
			if (cell != null)
			{
				return cell.TextValue;
			}
			else
			{
				return null;
			}
		}

		public void SetTextValue(int index, string value)
		{
			// Behaves like SetNumericValue but for text: a missing column makes the write a no-op.
			var cell = this.GetOrCreateCell(index);
			if (cell != null)
			{
				cell.TextValue = value;
			}
		}

		/// <summary>
		/// A read-only display field. A numeric key is shown through double.ToString, and a missing
		/// text key shows as null.
		/// </summary>
		[DatabaseColumn("DisplayedKeyValue", SqlDbType.NVarChar, 1000, IsDatabaseColumn = false, IsDisplayField = true, IsReadOnly = true)]
		public string DisplayedKeyValue
		{
			get { return this.GetKeyCellValue()?.ToString(); }
		}

		public CostItemAssembly GetCostItemAssembly()
		{
			return this.GetTable()?.GetCostItemAssembly();
		}

		public Guid CostItemAssemblyUID
		{
			// Guid.Empty when the owning table cannot be resolved.
			get { return this.GetTable()?.CostItemAssemblyUID ?? Guid.Empty; }
		}

		/// <summary>
		/// The table is looked up through the factory on every call; nothing is cached on the row.
		/// </summary>
		public CostItemAssemblyTable GetTable()
		{
			return CostItemAssemblyTableFactory.GetFactory().GetCostItemAssemblyTable(mJob, this.CostItemAssemblyTableUID);
		}

		public IEnumerable<CostItemAssemblyTableCell> GetCells()
		{
			return CostItemAssemblyTableCellFactory.GetFactory().GetBusinessObjects(mJob, "CostItemAssemblyTableRowUID", this.UID).OfType<CostItemAssemblyTableCell>();
		}

		/// <summary>
		/// Returns null when the table is missing or the index is at or past the column count. For
		/// example, with 3 columns, index 3 returns null.
		/// </summary>
		public CostItemAssemblyTableColumn GetColumn(int columnIndex)
		{
			CostItemAssemblyTableColumn column = null;

			var columns = this.GetTable()?.GetColumns().ToArray();
			if (columns != null && columnIndex < columns.Length)
			{
				column = columns[columnIndex];
			}

			return column;
		}

		public CostItemAssemblyTableColumn GetColumn(string columnName)
		{
			return this.GetTable()?.GetColumn(columnName);
		}

		public CostItemAssemblyTableCell GetCell(int columnIndex)
		{
			var column = this.GetColumn(columnIndex);
			return this.GetCell(column);
		}

		/// <summary>
		/// A null column gives a null cell instead of a factory lookup.
		/// </summary>
		public CostItemAssemblyTableCell GetCell(CostItemAssemblyTableColumn column)
		{
			CostItemAssemblyTableCell cell = null;

			if (column != null)
			{
				cell = CostItemAssemblyTableCellFactory.GetFactory().GetCostItemAssemblyTableCell(mJob, this, column);
			}

			return cell;
		}

		public CostItemAssemblyTableCell GetCell(string columnName)
		{
			CostItemAssemblyTableCell cell = null;

			// Resolves the column by name on the table, so an unknown name yields null.
			var column = this.GetTable()?.GetColumn(columnName);
			if (column != null)
			{
				cell = CostItemAssemblyTableCellFactory.GetFactory().GetCostItemAssemblyTableCell(mJob, this, column);
			}

			return cell;
		}

		private CostItemAssemblyTableCell GetOrCreateCell(int columnIndex)
		{
			var column = this.GetColumn(columnIndex);
			return this.GetOrCreateCell(column);
		}

		/// <summary>
		/// Looks for an existing cell first, so repeated writes to the same column reuse one cell.
		/// </summary>
		private CostItemAssemblyTableCell GetOrCreateCell(CostItemAssemblyTableColumn column)
		{
			CostItemAssemblyTableCell cell = null;

			if (column != null)
			{
				cell = this.GetCell(column);
				if (cell == null)
				{
					cell = CostItemAssemblyTableCellFactory.GetFactory().CreateCostItemAssemblyTableCell(mJob, this, column);
				}
			}

			return cell;
		}

		public CostItemAssemblyTableCell GetKeyCell()
		{
			var keyColumn = this.GetTable()?.GetKeyColumn();
			return this.GetCell(keyColumn);
		}

		/// <summary>
		/// When no key cell exists, the default for the key column is returned. That is 0.0 for a
		/// numeric key and null for a text key or when the table has no key column.
		/// </summary>
		public object GetKeyCellValue()
		{
			var keyColumn = this.GetTable()?.GetKeyColumn();
			var keyCell = this.GetCell(keyColumn);
			if (keyCell == null)
			{
				return this.GetDefaultCellValue(keyColumn);
			}
			else
			{
				return this.GetCellValue(keyCell);
			}
		}

		/// <summary>
		/// Uses the same fallback as GetKeyCellValue: the column's type default when the cell is
		/// missing.
		/// </summary>
		public object GetCellValue(string columnName)
		{
			var cell = this.GetCell(columnName);
			if (cell == null)
			{
				return this.GetDefaultCellValue(this.GetColumn(columnName));
			}
			else
			{
				return this.GetCellValue(cell);
			}
		}

		internal object GetCellValue(CostItemAssemblyTableCell cell)
		{
			// The cell's own column decides which value field is read.
			if (cell.GetColumn().IsNumericColumn)
			{
				return cell.NumericValue;
			}
			else
			{
				return cell.TextValue;
			}
		}

		internal object GetDefaultCellValue(CostItemAssemblyTableColumn column)
		{
			// true.Equals copes with a null column, because the lifted nullable bool is then null
			// and the comparison is false. A missing column therefore gets the text default null.
			if (true.Equals(column?.IsNumericColumn))
			{
				return 0.0d;
			}
			else
			{
				return (string)null;
			}
		}
	}

	public partial class CostItemAssemblyTableRowFactory : BusinessObjectFactory
	{
		/// <summary>
		/// Single shared instance; Initialize must run before rows are created so the factory is
		/// registered with its prototype and table name.
		/// </summary>
		private static readonly CostItemAssemblyTableRowFactory mInstance = new CostItemAssemblyTableRowFactory();

		public static void Initialize()
		{
			mInstance.Init(new CostItemAssemblyTableRow(), "CostItemAssemblyTableRows");
		}

		private CostItemAssemblyTableRowFactory()
		{
		}

		public static CostItemAssemblyTableRowFactory GetFactory()
		{
			return CostItemAssemblyTableRowFactory.mInstance;
		}

		public override Type GetRegisterDialogType()
		{
			return typeof(CostItemAssemblyTableRowRegisterDialog);
		}

		public override Type GetRegisterDialogTypeForEditing()
		{
			return typeof(CostItemAssemblyTableRecordDialog);
		}

		/// <summary>
		/// Starting a row batch also starts a cell batch, so callers batching rows do not have to
		/// batch cells separately.
		/// </summary>
		protected override void BeginBatchOperationEx(Job job)
		{
			CostItemAssemblyTableCellFactory.GetFactory().BeginBatchOperation(job);
		}

		protected override void EndBatchOperationEx(Job job)
		{
			CostItemAssemblyTableCellFactory.GetFactory().EndBatchOperation(job);
		}

		/// <summary>
		/// Returns null so that no row is created without a table; rows are created through
		/// CreateCostItemAssemblyTableRow.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return null;
		}

		public CostItemAssemblyTableRow CreateCostItemAssemblyTableRow(Job job, CostItemAssemblyTable table)
		{
			return (CostItemAssemblyTableRow)this.CreateBusinessObject(job, new CreateCommand(job, table), null);
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private CostItemAssemblyTable mTable;

			public CreateCommand(Job job, CostItemAssemblyTable table)
			{
				this.mJob = job;
				this.mTable = table;
			}

			/// <summary>
			/// Each create command always produces a new row.
			/// </summary>
			public override bool IsAlwaysCreateNew
			{
				get
				{
					return true;
				}
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new CostItemAssemblyTableRow(this.mJob, this.mTable, (CostItemAssemblyTableRowFactory)factory);
			}
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new CostItemAssemblyTableRow(job, columnValues, this);
		}

		public CostItemAssemblyTableRow GetCostItemAssemblyTableRow(Job job, Guid UID)
		{
			return (CostItemAssemblyTableRow)this.GetBusinessObject(job, UID);
		}

		public override bool CanCustomizeCaption(string columnName, out string errorMessage)
		{
			errorMessage = null;
			return false;
		}

		/// <summary>
		/// Appends the index to the base name, so a base of "Value" with index 3 gives "Value3".
		/// </summary>
		public override string GetCaption(Job job, string baseColumnName, int index)
		{
			return baseColumnName + index;
		}

		protected override void VerifyIsActionVisible(Action action, bool isDetail, InterfaceFlags chosenInterface, ref bool isVisible)
		{
			// Hides the EditNew and EditOpen actions.
			if (action.Identifier == "EditNew" || action.Identifier == "EditOpen")
			{
				isVisible = false;
			}
		}

		public override bool IsExcelLinkingAllowed
		{
			get { return false; }
		}

		public override bool AutoPopulateRegisterColumns
		{
			get { return false; }
		}

		/// <summary>
		/// Keeps only column infos whose index is negative. Per-cell values are restored separately
		/// from child undelete infos in RestoreDeletedObjects.
		/// </summary>
		protected override bool IsRestorableColumn(ColumnInfo columnInfo)
		{
			return base.IsRestorableColumn(columnInfo) && columnInfo.mIndex < 0;
		}

		/// <summary>
		/// Skips the call on empty input, because RestoreDeletedObjects reads the first element to
		/// get the job.
		/// </summary>
		internal void RestoreDeletedObjectsInternal(IEnumerable<UndeleteInfo> undeleteInfos)
		{
			if (undeleteInfos.Any())
			{
				this.RestoreDeletedObjects(new System.Collections.ArrayList(undeleteInfos.ToArray()));
			}
		}

		protected override void RestoreDeletedObjects(System.Collections.ArrayList undeleteInfos)
		{
			// The job of the first entry is used for every entry in the list.
			var job = ((UndeleteInfo)undeleteInfos[0]).Job;

			using (new BatchHelper(job, this, CostItemAssemblyTableCellFactory.GetFactory()))
			{
				foreach (UndeleteInfo undeleteInfo in undeleteInfos)
				{
					// The owning table UID is read from the saved row values at the position of
					// the CostItemAssemblyTableUID column.
					var assemblyTable = CostItemAssemblyTableFactory.GetFactory().GetCostItemAssemblyTable(
						job,
						(Guid)((object[])undeleteInfo.ColumnValues)[this.GetColumnInfo("CostItemAssemblyTableUID").mColumnIndex]);

					// When the table no longer exists, the row is not restored. An error is shown
					// only if user interaction is allowed.
					if (assemblyTable == null)
					{
						var canShowUI = UIHelper.IsUserInteractionAllowed;
						if (canShowUI)
						{
							ErrorHandler.Instance.ShowError(UIContent.CostItemAssemblyTableRowErrorCannotRestoreTableMissing, null);
						}
					}
					else
					{
						// A fresh row is created under the table, and the saved values are then
						// applied to it by RestoreDeletedObjectCore.
						var assemblyTableRow = this.CreateCostItemAssemblyTableRow(job, assemblyTable);

						this.RestoreDeletedObjectCore(assemblyTableRow, undeleteInfo, true);

						// Cell column positions are looked up once per restored row and reused for
						// every child cell.
						int assemblyTableColumnColumnIndex = CostItemAssemblyTableCellFactory.GetFactory().GetColumnInfo("CostItemAssemblyTableColumnUID").mColumnIndex;
						int numericValueColumnIndex = CostItemAssemblyTableCellFactory.GetFactory().GetColumnInfo("NumericValue").mColumnIndex;
						int textValueColumnIndex = CostItemAssemblyTableCellFactory.GetFactory().GetColumnInfo("TextValue").mColumnIndex;

						foreach (var childUndeleteInfo in undeleteInfo.ChildUndeleteInfos)
						{
							var assemblyTableColumn = CostItemAssemblyTableColumnFactory.GetFactory().GetCostItemAssemblyTableColumn(
								job,
								(Guid)((object[])childUndeleteInfo.ColumnValues)[assemblyTableColumnColumnIndex]);

							// Saved cells whose column has since been deleted are dropped.
							if (assemblyTableColumn != null)
							{
								var assemblyTableCell = CostItemAssemblyTableCellFactory.GetFactory().CreateCostItemAssemblyTableCell(job, assemblyTableRow, assemblyTableColumn);
								if (assemblyTableColumn.IsNumericColumn)
								{
									// Only the value field that matches the column type is
									// restored.
									assemblyTableCell.SetColumnValueDirect("NumericValue", ((object[])childUndeleteInfo.ColumnValues)[numericValueColumnIndex]);
								}
								else
								{
									assemblyTableCell.SetColumnValueDirect("TextValue", ((object[])childUndeleteInfo.ColumnValues)[textValueColumnIndex]);
								}

								if (assemblyTableColumn.IsUniqueKey)
								{
									// Another row may have taken this key since the delete, so the
									// restored key is made unique again.
									assemblyTableCell.MakeCellValueUnique();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Allows Clone only when the source is a row and the destination is either the same table
		/// or a row of that same table. In every other case the result is None.
		/// </summary>
		public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			var inputAction = BusinessObjectFactory.InsertActionFlags.None;

			var sourceAs = source as CostItemAssemblyTableRow;
			var destAs = dest as CostItemAssemblyTableRow;

			var assemblyTableDest = dest as CostItemAssemblyTable;
			if (assemblyTableDest == null && destAs != null)
			{
				assemblyTableDest = destAs.GetTable();
			}

			if ((sourceAs != null) && (assemblyTableDest != null) && (sourceAs.GetTable() == assemblyTableDest))
			{
				inputAction = InsertActionFlags.Clone;
			}

			return inputAction;
		}

		internal System.Collections.ArrayList InsertBusinessObjectsInternal(Job job, System.Collections.ArrayList parentObjects, System.Collections.ArrayList objects, BusinessObjectFactory.InsertActionFlags action, System.Collections.Hashtable userResponses)
		{
			return this.InsertBusinessObjects(job, parentObjects, objects, action, userResponses);
		}

		/// <summary>
		/// Clones each row, and moves it instead when the Move flag is set. Objects that are not
		/// rows are ignored, and null clones are left out of the result.
		/// </summary>
		protected override System.Collections.ArrayList InsertBusinessObjects(Job job, System.Collections.ArrayList parentObjects, System.Collections.ArrayList objects, BusinessObjectFactory.InsertActionFlags action, System.Collections.Hashtable userResponses)
		{
			var newObjects = new System.Collections.ArrayList();

			using (new BatchHelper(job, this))
			{
				foreach (var businessObject in objects)
				{
					if (businessObject is CostItemAssemblyTableRow)
					{
						var clone = ((CostItemAssemblyTableRow)businessObject).CloneTo(job, (action & InsertActionFlags.Move) > 0);
						if (clone != null)
						{
							newObjects.Add(clone);
						}
					}
				}
			}

			return newObjects;
		}

		/// <summary>
		/// Returns null when there are no column names or no value rows. Otherwise it queues
		/// InsertBlockRowsWork by name as request work with the packed arguments.
		/// </summary>
		protected override IEnumerable<TalvoNix.NetworkServices.Common.IRequest> PreInsertBlock(Job job, bool canCreateNewObjects, IEnumerable<BusinessObject> defaultParents, IEnumerable<BusinessObject> existingObjects, IEnumerable<string> columnNames, IEnumerable<object[]> columnValues)
		{
			if ((columnNames == null) || !columnNames.Any() || (columnValues == null) || !columnValues.Any())
			{
				return null;
			}

			var defaultParentBusinessObjects =
									defaultParents == null ? (object)typeof(System.Collections.ArrayList) : new System.Collections.ArrayList(defaultParents.ToArray());
			var existingBusinessObjects =
									existingObjects == null ? (object)typeof(System.Collections.ArrayList) : new System.Collections.ArrayList(existingObjects.ToArray());

			return (TalvoNix.NetworkServices.Common.IRequest[])(object)BusinessObjectRequestManager.RequestWork(new[] { job }, this, "InsertBlockRowsWork", null, new object[] { job, canCreateNewObjects, defaultParentBusinessObjects, existingBusinessObjects, columnNames.ToArray(), columnValues.ToList() });
		}

		/// <summary>
		/// Value rows are applied to the existing rows first, in order, and the rows left over
		/// create new rows in the first default parent table. For example, 5 value rows and 3
		/// existing rows update those 3 rows and create 2 new ones.
		/// </summary>
		private TalvoNix.NetworkServices.Common.IRequest[] InsertBlockRowsWork(Job job, bool canCreateNewObjects, System.Collections.ArrayList defaultParents, System.Collections.ArrayList existingObjects, string[] columnNames, System.Collections.Generic.List<object[]> columnValuesList)
		{
			var insertLedger = new List<IBusinessObjectRequestData>();

			using (new BatchHelper(job, this, CostItemAssemblyTableCellFactory.GetFactory()))
			{
				int rowIndex = 0;
				bool saveSuccessful;
				ValidationResult validationResult = new ValidationResult();

				// Update existing rows.

				if (existingObjects != null)
				{
					foreach (CostItemAssemblyTableRow costItemAssemblyTableRow in existingObjects)
					{
						int columnIndex = 0;
						// Each existing row consumes the next entry of the value list, which must
						// therefore have at least as many entries as there are existing rows.
						var columnValues = columnValuesList[rowIndex];

						foreach (string columnName in columnNames)
						{
							object columnValue = columnValues[columnIndex];
							// The request returned for each column edit goes into the ledger that
							// UndoInsertBlockRowsWork later replays.
							var request = ProcessDataColumnEventOnBusinessObjectThread(
								costItemAssemblyTableRow,
								columnName,
								columnValue,
								InputSource.Delivery,
								out saveSuccessful,
								out saveSuccessful,
								ref validationResult);

							if (request != null)
							{
								insertLedger.Add((IBusinessObjectRequestData)request.Data);
							}

							++columnIndex;
						}

						++rowIndex;
					}
				}

				// Create new rows.

				if (canCreateNewObjects && defaultParents != null && defaultParents.Count > 0)
				{
					// New rows are created only when the first default parent is a table;
					// otherwise the remaining value rows are ignored.
					var costItemAssemblyTable = defaultParents[0] as CostItemAssemblyTable;
					if (costItemAssemblyTable != null)
					{
						while (rowIndex < columnValuesList.Count)
						{
							var costItemAssemblyTableRow = this.CreateCostItemAssemblyTableRow(job, costItemAssemblyTable);
							// The key gets a unique default before the pasted values are applied,
							// and a pasted key value then overwrites it.
							costItemAssemblyTableRow.PopulateUniqueCellDefaultValue();

							// Records a Delete work request for the new row so that undo removes
							// it. The individual column edits on new rows are not recorded,
							// because the row's removal covers them.
							var request = BusinessObjectRequestManager.CreateWorkRequest(
								new[] { job },
								new[] { job },
								costItemAssemblyTableRow,
								"Delete",
								false, false, false, false, null);

							insertLedger.Add((IBusinessObjectRequestData)request.Data);

							int columnIndex = 0;
							var columnValues = columnValuesList[rowIndex];
							foreach (string columnName in columnNames)
							{
								object columnValue = columnValues[columnIndex];
								this.ProcessDataColumnEventOnBusinessObjectThread(
									costItemAssemblyTableRow,
									columnName,
									columnValue,
									InputSource.Delivery,
									out saveSuccessful,
									out saveSuccessful,
									ref validationResult);

								++columnIndex;
							}

							++rowIndex;
						}
					}
				}
			}

			if (insertLedger.Any())
			{
				// Bundles the ledger into one undo request that targets UndoInsertBlockRowsWork
				// and is linked to the current request's UID.
				var undoRequest = BusinessObjectRequestManager.CreateWorkRequest(
					new[] { job },
					new[] { job },
					this,
					"UndoInsertBlockRowsWork",
					false,
					false, false, false, null, job, insertLedger.ToArray());
				((IBusinessObjectRequestData)undoRequest.Data).UndoOfRequestUID = BusinessObjectFactory.CurrentRequest.UID;

				return new[] { undoRequest };
			}
			else
			{
				// An empty array means that nothing was recorded to undo.
				return new TalvoNix.NetworkServices.Common.IRequest[0];
			}
		}

		/// <summary>
		/// Replays the ledger in reverse order, so new rows are deleted first and the edits to
		/// existing rows are then reverted from last to first.
		/// </summary>
		private void UndoInsertBlockRowsWork(Job job, IBusinessObjectRequestData[] undoRequests)
		{
			using (new BatchHelper(job, this, CostItemAssemblyTableCellFactory.GetFactory()))
			{
				foreach (var undoRequest in undoRequests.AsEnumerable().Reverse())
				{
					var request = BusinessObjectRequestManager.CreateRequest("BusinessObjectWorkRequest", false, new[] { job }, new[] { job }, false);
					request.Data = undoRequest;

					BusinessObjectRequestManager.SendRequestCommon(request, null, null);
				}
			}
		}

		/// <summary>
		/// Rows report security fields, which UpdateSecurityFields forwards to the owning table.
		/// </summary>
		public override bool HasSecurityFields
		{
			get
			{
				return true;
			}
		}
	}
};
