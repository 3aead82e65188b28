using System;
using System.Collections;
using System.Data;
using System.Linq;
using TalvoNix.CostItemServices.Parametric.GUI;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.Parametric
{
	/// <summary>
	/// Represents the factory for <see cref="CostItemAssemblyTable"/>.
	/// </summary>
	public partial class CostItemAssemblyTableFactory : BusinessObjectFactory, IFilterableFactory
	{
		#region Fields

		private static readonly CostItemAssemblyTableFactory mInstance = new CostItemAssemblyTableFactory();

		#endregion

		#region Constructors

		private CostItemAssemblyTableFactory()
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
			mInstance.Init(new CostItemAssemblyTable(), "CostItemAssemblyTables");
		}

		public override Type GetRegisterDialogType()
		{
			return typeof(CostItemAssemblyTableRegisterDialog);
		}

		// See CostItemAssemblyRecordDialog.
		public override Type GetRegisterDialogTypeForEditing()
		{
			return typeof(CostItemAssemblyRecordDialog);

		}

		protected override BusinessObjectFactoryActionConsumer CreateActionConsumer()
		{
			return base.CreateActionConsumer();
		}

		/// <summary>
		/// Returns the static (singleton) instance of this type. 
		/// </summary>
		/// <returns>The static (singleton) instance of this type.</returns>
		public static CostItemAssemblyTableFactory GetFactory()
		{
			return mInstance;
		}

		protected override void BeginBatchOperationEx(Job job)
		{
			// Children are begun in the order columns then rows, and ended in reverse order.
			CostItemAssemblyTableColumnFactory.GetFactory().BeginBatchOperation(job);
			CostItemAssemblyTableRowFactory.GetFactory().BeginBatchOperation(job);
		}

		protected override void EndBatchOperationEx(Job job)
		{
			CostItemAssemblyTableRowFactory.GetFactory().EndBatchOperation(job);
			CostItemAssemblyTableColumnFactory.GetFactory().EndBatchOperation(job);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default table is created with an empty code.
			return CreateCostItemAssemblyTable(job, string.Empty);
		}

		/// <summary>
		/// Creates a new assembly table.
		/// </summary>
		/// <param name="job">The job.</param>
		/// <param name="code">The code.</param>
		/// <returns>The new table.</returns>
		public CostItemAssemblyTable CreateCostItemAssemblyTable(Job job, string code)
		{
			return (CostItemAssemblyTable)base.CreateBusinessObject(
				job,
				new CreateCommand(job, code),
				new GetCommand(code));
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new CostItemAssemblyTable(job, columnValues, this);
		}

		/// <summary>
		/// Gets an existing assembly table.
		/// </summary>
		/// <param name="job">The job.</param>
		/// <param name="UID">The UID of the table.</param>
		/// <returns>The table, if found, otherwise null.</returns>
		public CostItemAssemblyTable GetCostItemAssemblyTable(Job job, Guid UID)
		{
			return (CostItemAssemblyTable)base.GetBusinessObject(job, UID);
		}

		/// <summary>
		/// Get a table corresponding to the the given assembly and code. Note that tables may not belong to assemblies at all.
		/// </summary>
		/// <param name="job"></param>
		/// <param name="assembly"></param>
		/// <param name="code"></param>
		/// <returns></returns>
		public CostItemAssemblyTable GetCostItemAssemblyTable(Job job, CostItemAssembly assembly, string code)
		{
			// Several tables in a library job may share a code; a table for this assembly is
			// preferred, then one with no assembly. A null result means neither exists.
			if (job.IsLibraryJob)
			{
				var tables = GetBusinessObjects(job, ColumnNames.Code, code).OfType<CostItemAssemblyTable>();

				// First, try to find a table whose assembly matches the given one.
				if (assembly != null)
				{
					var matchingTable = tables.FirstOrDefault(table => table.CostItemAssemblyUID == assembly.UID);
					if (matchingTable != null)
						return matchingTable;
				}

				// If we didn't find what we were looking for, try to find a table that has no assembly.
				return tables.FirstOrDefault(table => table.CostItemAssemblyUID == Guid.Empty);
			}
			else
			{
				var table = (CostItemAssemblyTable)GetBusinessObject(job, ColumnNames.Code, code);
				// Outside library jobs the code is unique. A table tied to a different assembly is
				// rejected, while a table with no assembly matches any assembly.
				if (assembly != null && table != null && table.CostItemAssemblyUID != Guid.Empty && table.CostItemAssemblyUID != assembly.UID)
				{
					// Cannot use this table because it belongs to a different assembly.
					table = null;
				}
				return table;
			}
		}

		/// <summary>
		/// Returns the collection of objects of the given type.
		/// </summary>
		/// <param name="job">The job.</param>
		/// <param name="resourceType">Type of object to return from the collection.</param>
		/// <returns>The collection of objects of the given type.</returns>
		public ArrayList GetBusinessObjects(Job job, FilterableObjectTypes resourceType)
		{
			// The type argument is ignored; this always returns the tables that have no assembly.
			return GetBusinessObjects(job, CostItemAssemblyTableFactory.ColumnNames.CostItemAssemblyUID, Guid.Empty);
		}

		protected override void RestoreDeletedObjects(ArrayList undeleteInfos)
		{
			// Assumes the list is not empty; the job is taken from the first entry.
			Job job = ((UndeleteInfo)undeleteInfos[0]).Job;
			// One batch covers tables, columns, rows and cells, so all the nested restores share
			// it.
			using (new BatchHelper(job, this, CostItemAssemblyTableColumnFactory.GetFactory(), CostItemAssemblyTableRowFactory.GetFactory(), CostItemAssemblyTableCellFactory.GetFactory()))
			{
				foreach (UndeleteInfo undeleteInfo in undeleteInfos)
				{
					var code = (string)((object[])undeleteInfo.ColumnValues)[GetColumnInfo(ColumnNames.Code).mColumnIndex];
					// The table is recreated from its stored code and receives a new UID.
					CostItemAssemblyTable tableNew = CreateCostItemAssemblyTable(job, code);

					// Remove the column created along with the new table; the restored columns take its place.
					CostItemAssemblyTableColumn originalColumn = tableNew.GetColumns().FirstOrDefault();
					if (originalColumn != null)
					{
						// The unique key flag is cleared first so that deleting the last key
						// column is allowed.
						originalColumn.SetColumnValueDirect(CostItemAssemblyTableColumnFactory.ColumnName.IsUniqueKey, false);
						originalColumn.Delete(this, true);
					}

					RestoreDeletedObjectCore(tableNew, undeleteInfo, true);

					// Have to assign the new table UID to the underlying columns, as we don't have the logic for restoring the children BEFORE the parent
					// and the original table UID may not exist any longer.
					foreach (UndeleteInfo columnUndeleteInfo in undeleteInfo.ChildUndeleteInfos)
					{
						((object[])columnUndeleteInfo.ColumnValues)[columnUndeleteInfo.Factory.GetColumnInfo("CostItemAssemblyTableUID").mColumnIndex] = tableNew.UID;
					}

					// Columns have to be restored before rows, because the column mapping is
					// needed to repoint cell references.
					var columnUndeleteInfos = undeleteInfo.ChildUndeleteInfos.Where(x => x.Factory == CostItemAssemblyTableColumnFactory.GetFactory());
					var columnMapping = CostItemAssemblyTableColumnFactory.GetFactory().RestoreDeletedObjectsInternal(columnUndeleteInfos);

					var rowUndeleteInfos = undeleteInfo.ChildUndeleteInfos.Where(x => x.Factory == CostItemAssemblyTableRowFactory.GetFactory());
					var cellUndeleteColumnIndex = CostItemAssemblyTableCellFactory.GetFactory().GetColumnInfo("CostItemAssemblyTableColumnUID").mColumnIndex;
					foreach (var rowUndeleteInfo in rowUndeleteInfos)
					{
						foreach (var cellUndeleteInfo in rowUndeleteInfo.ChildUndeleteInfos)
						{
							var originalColumnUID = (Guid)((object[])cellUndeleteInfo.ColumnValues)[cellUndeleteColumnIndex];
							Guid columnUID;
							// A cell naming a column that was not restored keeps its old column
							// UID.
							if (columnMapping.TryGetValue(originalColumnUID, out columnUID))
							{
								((object[])cellUndeleteInfo.ColumnValues)[cellUndeleteColumnIndex] = columnUID;
							}
						}
					}
					CostItemAssemblyTableRowFactory.GetFactory().RestoreDeletedObjectsInternal(rowUndeleteInfos);
				}
			}
		}

		public override bool HasSecurityFields
		{
			get { return true; }
		}

		protected override bool IsTrackingObjectsClonedInBatch
		{
			get { return true; }
		}

		public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			InsertActionFlags action = InsertActionFlags.None;
			if (source is CostItemAssemblyTable)
			{
				action = InsertActionFlags.AddExisting;
				// Children are copied only when the table comes from another job; within the same
				// job only the table itself is added.
				if (((CostItemAssemblyTable)source).JobAttachedTo != job)
				{
					action |= InsertActionFlags.IncludeChildren;
				}
			}
			return action;
		}

		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			var newObjects = new ArrayList();
			using (new BatchHelper(job, this))
			{
				// The progress dialog is used only for more than 10 objects.
				bool showProgress = objects.Count > 10;
				if (showProgress)
				{
					ProgressBarDialog.Instance.Init(objects.Count, string.Format(UserInterface.UIContent.Reproducing, HumanReadableName));
				}

				foreach (BusinessObject bo in objects)
				{
					if (bo is CostItemAssemblyTable)
					{
						if (showProgress)
						{
							ProgressBarDialog.Instance.Step(string.Format(UserInterface.UIContent.Reproducing, bo.ToString()));
						}

						// Note that table may be under an assembly or not at all
						CostItemAssemblyTable table = parentObjects?.OfType<CostItemAssemblyTable>().FirstOrDefault();

						// Attempt to find the assembly via this table
						var assembly = (CostItemAssembly)table?.GetCostItemAssembly();
						if (assembly == null)  // If we didn't find an assembly...
						{
							// Attempt to find one in the directory instead
							assembly = (CostItemAssembly)parentObjects?.OfType<CostItemAssembly>().FirstOrDefault();
						}

						bool ignoreInRepresentsResult;
						var newObject = (CostItemAssemblyTable)bo.CloneTo(job, (action & InsertActionFlags.IncludeChildren) > 0, out ignoreInRepresentsResult, CostItemAssemblyTableFactory.ColumnNames.CostItemAssemblyUID, assembly);
						if (newObject != null)
						{
							newObjects.Add(newObject);
						}

					}
				}

				if (showProgress)
				{
					ProgressBarDialog.Instance.WorkCompleted();
				}
			}

			return newObjects;
		}
		#endregion

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			public CreateCommand(Job job, string code)
			{
				mJob = job;
				mCode = code;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new CostItemAssemblyTable(mJob, mCode, (CostItemAssemblyTableFactory)factory);
			}

			/// <summary>
			/// Returning false lets creation reuse a table found by GetCommand under the same code.
			/// </summary>
			public override bool IsAlwaysCreateNew
			{
				get { return false; }
			}

			private Job mJob;
			private string mCode;
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string code)
			{
				mColumnValues[ColumnNames.Code] = code;
			}
		}
	}
}
