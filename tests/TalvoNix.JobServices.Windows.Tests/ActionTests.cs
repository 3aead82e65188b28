/*
 * Opens the JobStatus register window on the BidMaster job and clicks the grid's context-menu copy
 * item, as a user would. It then checks that the focused status's UID is what the clipboard holds.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;
using Xunit;

namespace TalvoNix.JobServices.Windows.Tests
{
	/// <summary>
	/// The actions that the program's ActionInitializer registers, chosen in a register window as
	/// a user chooses them.
	/// </summary>
	public class ActionTests
	{
		[Fact]
		public void CopyFromTheJobStatusRegisterGridMenuPutsTheSelectedStatusOnTheClipboard()
		{
			Job bidMaster = WindowTestEnvironment.BidMasterJob;

			Form register = DialogManager.Instance.ShowRegisterDialog(bidMaster, JobStatusFactory.GetFactory());
			try
			{
				// The grid is a private field of StandardRegisterForm, reached through reflection.
				GridControlEx grid = (GridControlEx)typeof(StandardRegisterForm).GetField("gridControl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(register);
				Guid selected = ((BusinessObject)grid.PrimaryView.GetRow(grid.PrimaryView.FocusedRowHandle)).UID;
				// The menu item is found by its accessible name and must match exactly one item.
				ToolStripItem copy = grid.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(x => x.AccessibleName == "Edit Copy");
				Assert.True(copy.Available && copy.Enabled);

				copy.PerformClick();

				// The clipboard must hold exactly the one UID that was focused when the copy ran.
				Assert.Equal(new object[] { selected }, BusinessObjectManager.Instance.GetClipboardInfo(true).BusinessObjectUids.ToArray());
			}
			finally
			{
				// The window is closed through DialogManager so the manager also drops it, even
				// when an assertion fails.
				DialogManager.Instance.CloseDialog(bidMaster, register);
			}
		}
	}
}
