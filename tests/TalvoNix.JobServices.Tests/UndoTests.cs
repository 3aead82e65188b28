/*
 * Checks undo on column changes. A ColumnChangeRequest is built through its non-public
 * constructor, and its non-public GetUndoRequest is called through reflection. The undo request
 * swaps the current and proposed values, and undoing the undo restores the original change.
 */
using System;
using System.Collections;
using System.Reflection;
using Xunit;

namespace TalvoNix.JobServices.Tests
{
	public class UndoTests
	{
		/// <summary>
		/// Makes a one-row change request on the job's own UID for the named column, using that
		/// column's index from JobFactory; the column name must exist in the factory.
		/// </summary>
		private static ColumnChangeRequest CreateColumnChange(Job job, string columnName, object currentValue, object proposedValue)
		{
			JobFactory factory = JobFactory.GetFactory();
			ArrayList changes = new ArrayList { new ColumnChangeInfo(job.UID, currentValue, proposedValue) };
			ConstructorInfo constructor = typeof(ColumnChangeRequest).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
				new[] { typeof(Job), typeof(BusinessObjectFactory), typeof(InputSource), typeof(string), typeof(int), typeof(ArrayList) }, null);
			return (ColumnChangeRequest)constructor.Invoke(new object[] { job, factory, InputSource.Normal, columnName, factory.GetColumnInfo(columnName).mColumnIndex, changes });
		}

		private static ColumnChangeRequest GetUndo(ColumnChangeRequest request)
		{
			// Calls the non-public undo builder, which returns a new request for the opposite
			// change.
			MethodInfo getUndo = typeof(ColumnChangeRequest).GetMethod("GetUndoRequest", BindingFlags.Instance | BindingFlags.NonPublic);
			return (ColumnChangeRequest)getUndo.Invoke(request, null);
		}

		[Fact]
		public void UndoOfAColumnChangePutsTheOldValueBackAndItsUndoRedoesTheChange()
		{
			Job job = JobTestEnvironment.BidMasterJob;
			ColumnChangeRequest change = CreateColumnChange(job, "Description", "Old text", "New text");

			ColumnChangeRequest undo = GetUndo(change);
			ColumnChangeInfo undoInfo = (ColumnChangeInfo)undo.mColumnChangeInfos[0];
			Assert.Equal("Description", undo.mColumnName);
			Assert.Equal(job.UID, undoInfo.mBusinessObjectUID);
			// The undo proposes the old value and treats the new one as current: "New text"
			// becomes current, "Old text" becomes proposed.
			Assert.Equal("New text", undoInfo.mCurrentValue);
			Assert.Equal("Old text", undoInfo.mProposedValue);

			ColumnChangeInfo redoInfo = (ColumnChangeInfo)GetUndo(undo).mColumnChangeInfos[0];
			Assert.Equal("Old text", redoInfo.mCurrentValue);
			Assert.Equal("New text", redoInfo.mProposedValue);
		}

		[Fact]
		public void UndoOfAChangeWithItsOwnColumnNamePutsTheOldValueBackInThatColumn()
		{
			Job job = JobTestEnvironment.BidMasterJob;
			ColumnChangeRequest change = CreateColumnChange(job, "Description", "Old text", "New text");
			// ModifyRequest gives this row its own column, City, with its own values, which
			// replace the Description change for the undo.
			change.ModifyRequest(job.UID, "City", "Old city", "New city");

			ColumnChangeRequest undo = GetUndo(change);
			ColumnChangeInfo undoInfo = (ColumnChangeInfo)undo.mColumnChangeInfos[0];
			// The undo info resolves to City through GetColumnName, not to the request's
			// Description column.
			Assert.Equal("City", undo.GetColumnName(undoInfo));
			Assert.Equal("Old city", undoInfo.mProposedValue);
		}
	}
}
