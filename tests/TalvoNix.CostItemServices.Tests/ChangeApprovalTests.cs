using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.PayItemServices.Budget.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// The change record window's Edit menu approves the change it shows.
	/// </summary>
	public class ChangeApprovalTests
	{
		[Fact]
		public void ApproveOnTheChangeRecordApprovesTheChange()
		{
			CostItemTestJob stored = new CostItemTestJob();
			lock (typeof(ChangeTests))
			{
				if (ChangeFactory.GetFactory().TableName == null)
				{
					CompositeChangeDetailFactory.Initialize();
					ChangeFactory.Initialize();
				}
				if (BudgetChangeDetailFactory.GetFactory().TableName == null)
					BudgetChangeDetailFactory.Initialize();
				if (ContractChangeDetailFactory.GetFactory().TableName == null)
					ContractChangeDetailFactory.Initialize();
			}
			ChangeFactory factory = ChangeFactory.GetFactory();
			// A pending budget move with no details (its net is zero, so it can be approved), shown in dollars.
			AppConfiguration.Instance.SetDisplayCurrencyName("Approve-1", "Dollar");
			stored.Rows["Currencies"] = new[] { Row(CurrencyFactory.GetFactory(), Guid.NewGuid(), "Name", "Dollar", "Code", "USD") };
			stored.Rows["Changes"] = new[] { Row(factory, Guid.NewGuid(), "ChangeID", 1, "Description", "Moved") };
			// The changes' register in the Factories table, with a field for each of its user tag columns (the record binds them).
			Guid register = Guid.NewGuid();
			stored.Rows["Factories"] = new[] { Row(FactoryFactory.GetFactory(), register, "TableName", factory.FactoryForUserTags.TableName, "HasTags", true) };
			stored.Rows["Fields"] = factory.ColumnInfos.Cast<ColumnInfo>().Where(x => x.Factory is UserTagFactory)
				.Select(x => Row(FieldFactory.GetFactory(), Guid.NewGuid(), "FactoryUID", register, "FieldName", x.mColumnName)).ToArray();
			// Every job holds its root cost item, which a ready job prices.
			stored.Rows["CostItems"] = new[] { stored.CostItem(Guid.NewGuid(), "WbsCode", "0", "Code", "0", "Description", "Job", "PredefinedID", 1) };
			Job job = stored.Load("Approve-1", true);
			Change change = factory.GetChange(job, 1);

			Form dialog = DialogManager.Instance.ShowRecordDialog(job, new ArrayList { change });
			try
			{
				Assert.IsType<BudgetAndContractChangesRecordDialog>(dialog);
				((HDBaseForm)dialog).ActionManager.DoAction("EditApprove", InterfaceFlags.Menu);

				// The approval is a request on the business object thread.
				Assert.True(System.Threading.SpinWait.SpinUntil(() => change.IsApproved, 5000));
			}
			finally
			{
				DialogManager.Instance.CloseDialog(job, dialog);
			}
		}
	}
}
