using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.DataFoundationServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;
using Xunit;
using static TalvoNix.DataFoundationServices.Tests.FoundationJobEnvironment;

namespace TalvoNix.DataFoundationServices.Tests
{
	[Collection(FoundationJobEnvironment.CollectionName)]
	public class AccountWindowTests
	{
		[Fact]
		public void TheAccountRecordDialogShowsTheAccountAndTakesATypedDescription()
		{
			Account account = AccountFactory.GetFactory().GetAccount(LoadedJob, Paving);

			Form dialog = DialogManager.Instance.ShowRecordDialog(LoadedJob, new ArrayList { account });
			try
			{
				Assert.IsType<AccountRecordDialog>(dialog);
				Assert.Equal("200", Field<TextBox>(dialog, "txtCode").Text);
				TextBox description = Field<TextBox>(dialog, "txtDescription");
				description.Select();
				description.Text = "Paving";
				description.Modified = true; // as typing leaves it
				((Button)dialog.CancelButton).Select(); // leaving the box writes the value

				// The value is set by a request on the business object thread.
				Assert.True(System.Threading.SpinWait.SpinUntil(() => account.Description == "Paving", 5000));
			}
			finally
			{
				DialogManager.Instance.CloseDialog(LoadedJob, dialog);
			}
		}

		[Fact]
		public void TheAccountRegisterListsTheAccountsOfTheJob()
		{
			Form register = DialogManager.Instance.ShowRegisterDialog(LoadedJob, AccountFactory.GetFactory());
			try
			{
				Assert.IsType<StandardRegisterDialog>(register);
				GridViewEx view = Field<GridControlEx>(register, typeof(StandardRegisterForm), "gridControl").PrimaryView;
				string[] codes = Enumerable.Range(0, view.RowCount).Select(i => (string)view.GetRowCellValue(i, "Code")).OrderBy(x => x).ToArray();
				Assert.Equal(new[] { "100", "100-20", "100-20-5", "200", "300", "300.1", "300.2" }, codes);
			}
			finally
			{
				DialogManager.Instance.CloseDialog(LoadedJob, register);
			}
		}

		private static T Field<T>(Form dialog, string name)
		{
			return Field<T>(dialog, typeof(AccountRecordForm), name);
		}

		private static T Field<T>(object owner, System.Type declaringType, string name)
		{
			return (T)declaringType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}
	}
}
