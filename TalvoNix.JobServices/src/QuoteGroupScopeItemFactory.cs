/*
 * Manages quote group scope items within a job through a single shared factory instance, which
 * Initialize binds to a prototype item and the "QuoteGroupScopeItems" table. For drag and drop,
 * GetAllowedInsertAction chooses copy or move, PreInsertBusinessObjects rejects batches holding
 * other types, and InsertBusinessObjects clones the items under the target group and renumbers
 * them inside one batch operation. RestoreDeletedObjects rebuilds deleted items from their saved
 * column values. UpgradeData patches tables saved by older builds, applying each version step in
 * turn.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	public class QuoteGroupScopeItemFactory : BusinessObjectFactory
	{
		protected class GetCommand : GetBusinessObjectCommand { }
		/// <summary>
		/// Keeps the job passed in so that every item this command creates is attached to that job.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			Job mJob;
			public CreateCommand(Job job)
			{
				mJob = job;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new QuoteGroupScopeItem(mJob, (QuoteGroupScopeItemFactory)factory);
			}
		}

		private static readonly QuoteGroupScopeItemFactory mInstance = new QuoteGroupScopeItemFactory();

		public event JobEventHandler RefreshUIRequested;

		private QuoteGroupScopeItemFactory()
		{

		}

		/// <summary>
		/// Does nothing when there are no subscribers or user interaction is disallowed; otherwise
		/// the handlers are dispatched through GuiThreadInvoker with the job as their argument.
		/// </summary>
		public void RaiseRefreshUI(Job job)
		{
			if (RefreshUIRequested != null && UIHelper.IsUserInteractionAllowed)
			{
				GuiThreadInvoker.InvokeOrBeginInvoke(RefreshUIRequested, new object[] { job });
			}
		}

		public static void Initialize()
		{
			mInstance.Init(new QuoteGroupScopeItem(), "QuoteGroupScopeItems");
		}

		public static QuoteGroupScopeItemFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// Goes through the base CreateBusinessObject, passing the create command that builds the
		/// item and an empty get command.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return (QuoteGroupScopeItem)CreateBusinessObject(job, new CreateCommand(job), new GetCommand());
		}

		public QuoteGroupScopeItem GetQuoteGroupScopeItem(Job job, Guid UID)
		{
			return (QuoteGroupScopeItem)GetBusinessObject(job, UID);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new QuoteGroupScopeItem(job, columnValues, this);
		}

		/// <summary>
		/// Only the "EditNew" action under the default interface is hidden; for every other case
		/// isVisible keeps the value passed in.
		/// </summary>
		protected internal override void VerifyIsActionVisible(TalvoNix.SecurityServices.Action action, bool isDetail, TalvoNix.SecurityServices.InterfaceFlags chosenInterface, ref bool isVisible)
		{
			if ((action.Identifier == "EditNew") && (chosenInterface == TalvoNix.SecurityServices.InterfaceFlags.Default))
				isVisible = false;
		}

		/// <summary>
		/// An item from another job gives Copy, an item from this job gives Move, and any other
		/// source gives None, whatever the destination.
		/// </summary>
		public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			InsertActionFlags action = InsertActionFlags.None;

			if (source is QuoteGroupScopeItem)
			{
				if (((BusinessObject)source).JobAttachedTo != job)
				{
					action = InsertActionFlags.Copy;
				}
				else
				{
					action = InsertActionFlags.Move;
				}
			}

			return action;
		}

		public override bool UseInsertWhenDragDrop(BusinessObject source, BusinessObject dest, bool isCopy)
		{
			return source is QuoteGroupScopeItem;
		}

		protected override ArrayList InsertBusinessObjects(Job job,
			ArrayList parentObjects,
			ArrayList objects,
			InsertActionFlags action,
			Hashtable userResponses)
		{
			ArrayList insertedObjects = new ArrayList();

			// Returns an empty list without starting a batch when there is nothing to insert or no
			// parent to insert under.
			if ((objects.Count == 0) || (parentObjects == null) || (parentObjects.Count == 0))
				return insertedObjects;

			bool isCopy = (action & InsertActionFlags.Copy) > 0;
			// The drop target may be a group tag or a scope item; dropping onto an item uses that
			// item's group and position.
			QuoteGroupTag groupTag = parentObjects[0] as QuoteGroupTag;
			QuoteGroupScopeItem dropPath = parentObjects[0] as QuoteGroupScopeItem;

			if (dropPath != null) groupTag = dropPath.QuoteGroup;

			int rowNumber = -1;

			BeginBatchOperation(job);

			foreach (object obj in objects)
			{
				// The row number is read from the target item only once, so later items continue
				// from it; dropping three items onto row 4 gives rows 4, 5 and 6.
				if (dropPath != null && rowNumber == -1)
				{
					rowNumber = dropPath.RowNumber;
				}

				if (obj is QuoteGroupScopeItem)
				{
					bool capturedAppendAtEndOfList = false;
					QuoteGroupScopeItem newItem = ((QuoteGroupScopeItem)obj).CloneTo(job, isCopy, out capturedAppendAtEndOfList, "QuoteGroupUID", groupTag) as QuoteGroupScopeItem;

					if (newItem != null)
					{
						insertedObjects.Add(newItem);

						if (rowNumber != -1)
						{
							newItem.SetRowNumber(rowNumber++, true);
						}
						else if (capturedAppendAtEndOfList)
						{
							newItem.SetRowNumber(int.MaxValue, false);
						}
					}
				}
			}

			EndBatchOperation(job);

			return insertedObjects;
		}

		protected override bool PreInsertBusinessObjects(Job job,
			ArrayList parentObjects,
			ArrayList objects,
			InsertActionFlags action,
			Hashtable userResponses)
		{
			// A single item of any other type rejects the whole insert.
			foreach (object obj in objects)
			{
				if (!(obj is QuoteGroupScopeItem))
					return false;
			}

			return true;
		}

		protected override void RestoreDeletedObjects(ArrayList undeleteInfos)
		{
			// Expects at least one entry, and every entry is restored into the first entry's job
			// inside one batch.
			Job job = ((UndeleteInfo)undeleteInfos[0]).Job;

			using (new BatchHelper(job, this))
			{
				foreach (UndeleteInfo undeleteInfo in undeleteInfos)
				{
					QuoteGroupScopeItem qgsi = (QuoteGroupScopeItem)CreateDefaultBusinessObject(job);
					object[] columnValues = undeleteInfo.ColumnValues;

					qgsi.QuoteGroupUID = (Guid)columnValues[(int)mColumnValueIndices["QuoteGroupUID"]];
					qgsi.Description = (string)columnValues[(int)mColumnValueIndices["Description"]];
					qgsi.RowNumber = (int)columnValues[(int)mColumnValueIndices["RowNumber"]];

					// IsPercent decides whether the percent or the amount is restored; the other
					// value is left as the new item's default.
					if ((bool)columnValues[(int)mColumnValueIndices["IsPercent"]])
					{
						qgsi.ConditionPercent = (double)columnValues[(int)mColumnValueIndices["ConditionPercent"]];
					}
					else
					{
						qgsi.ConditionAmount = (double)columnValues[(int)mColumnValueIndices["ConditionAmount"]];
					}
				}
			}
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			// For each live group, its items are selected in Description order, and if any live
			// item has no RowNumber, all live items in that group are numbered from 1; rows B, A
			// (null), C become A=1, B=2, C=3.
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "15.0.0.11"))
			{
				foreach (DataRow groupRow in table.DataSet.Tables[QuoteGroupTagFactory.GetFactory().TableName].Rows)
				{
					if (groupRow.RowState != DataRowState.Deleted && groupRow.RowState != DataRowState.Detached)
					{
						DataRow[] rows = table.Select("QuoteGroupUID='" + groupRow[KeyColumnName].ToString() + "'", "Description");
						bool needsRowNumberUpdate = false;

						for (int i = 0; !needsRowNumberUpdate && i < rows.Length; i++)
						{
							if (rows[i].RowState != DataRowState.Deleted &&
								rows[i].RowState != DataRowState.Detached &&
								Convert.IsDBNull(rows[i]["RowNumber"]))
							{
								needsRowNumberUpdate = true;
							}
						}

						if (needsRowNumberUpdate)
						{
							int index = 0;
							for (int rowNumber = 1; index < rows.Length; index++)
							{
								if (rows[index].RowState == DataRowState.Deleted || rows[index].RowState == DataRowState.Detached)
								{
									continue;
								}
								else
								{
									rows[index]["RowNumber"] = rowNumber++;
								}
							}
						}
					}
				}
			}

			// A missing IsInclusion value on a live row defaults to true.
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "19.2.0.25"))
			{
				foreach(DataRow row in table.Rows)
				{
					if(row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
					{
						if(row.IsNull("IsInclusion"))
						{
							row["IsInclusion"] = true;
						}
					}
				}
			}

			// Groups live rows that share group UID, row number and description, then keeps the
			// first row of each group and deletes the others along with the QuoteScopeItems rows
			// whose QuoteGroupScopeItemUID points to them.
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "21.10.0.8"))
			{
				var qgsiTable = table.DataSet.Tables["QuoteScopeItems"];
				var rowsTable = table.AsEnumerable();

				//this removes any duplicates
				foreach (var group in rowsTable.Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).GroupBy(row => $"{row["QuoteGroupUID"]} {row["RowNumber"]} {row["Description"]}"))
				{
					// Skip(1) leaves the first row of each group in place, so a group with a
					// single row deletes nothing.
					var duplicateArray = group.Skip(1).ToArray();

					if ( duplicateArray.Any() )
					{
						foreach (var duplicateRow in duplicateArray)
						{
							foreach (var scopeItemRow in qgsiTable.Select($"QuoteGroupScopeItemUID='{duplicateRow[KeyColumnName]}'"))
							{
								scopeItemRow.Delete();
							}

							duplicateRow.Delete();
						}
					}
				}
			}
		}
	}
}
