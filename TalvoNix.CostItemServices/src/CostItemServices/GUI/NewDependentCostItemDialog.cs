/*
 * Asks what a new dependent cost item should be based on and maps the checked radio button to a
 * cost item type. The job-price, finance-cost and bond-table choices count only while their
 * buttons are enabled. UpdatePredefinedChoices sets that enabled state from the job's existing
 * predefined cost items and from whether the job is a library job. The choices are refreshed on
 * load and again whenever the factory reports cost items with listed predefined IDs being created
 * or deleted for the job. Those factory handlers are added in the constructor and removed when the
 * form closes.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	public class NewDependentCostItemDialog : NewDependentCostItemForm
	{
		/// <summary>
		/// Only created or deleted cost items whose PredefinedID is in this list trigger a refresh
		/// of the choices.
		/// </summary>
		private static readonly int[] mPredefinedIdsToCheck = new int[] { 11, 13, 12 };

		public Job Job
		{
			get;
			private set;
		}

		/// <summary>
		/// The Enabled check means a button left checked after being disabled does not count as
		/// selected.
		/// </summary>
		public bool IsBasedOnJobPrice
		{
			get
			{
				return this.rbJobPrice.Enabled && this.rbJobPrice.Checked;
			}
		}

		public bool IsBasedOnJobFinanceCost
		{
			get
			{
				return this.rbJobFinanceCost.Enabled && this.rbJobFinanceCost.Checked;
			}
		}

		public bool IsBasedOnBondTable
		{
			get
			{
				return this.rbBondTable.Enabled && this.rbBondTable.Checked;
			}
		}

		public bool IsBasedOnDirectCosts
		{
			get
			{
				return this.rbDirectCosts.Checked;
			}
		}

		public bool IsBasedOnIndirectCosts
		{
			get
			{
				return this.rbIndirectCosts.Checked;
			}
		}

		public bool IsBasedOnManHours
		{
			get
			{
				return this.rbManHours.Checked;
			}
		}

		public bool IsBasedOnEquipHours
		{
			get
			{
				return this.rbEquipHours.Checked;
			}
		}

		public bool IsBasedOnResourceUtilization
		{
			get
			{
				return this.rbResourceUtilization.Checked;
			}
		}

		public bool IsBasedOnAssemblyUtilization
		{
			get
			{
				return this.rbAssemblyUtilization.Checked;
			}
		}

		/// <summary>
		/// Checks the choices in a fixed order and returns the first match. If nothing counts as
		/// selected, the result is the plain CostItem type. For example, a checked but disabled
		/// job-price button falls through to CostItem.
		/// </summary>
		public CostItem.CostItemTypes CostItemType
		{
			get
			{
				if (this.IsBasedOnBondTable == true)
				{
					return CostItem.CostItemTypes.Bond;
				}
				else if (this.IsBasedOnDirectCosts == true)
				{
					return CostItem.CostItemTypes.DependentDirectCost;
				}
				else if (this.IsBasedOnEquipHours == true)
				{
					return CostItem.CostItemTypes.DependentEquipHours;
				}
				else if (this.IsBasedOnIndirectCosts == true)
				{
					return CostItem.CostItemTypes.DependentIndirectCost;
				}
				else if (this.IsBasedOnJobFinanceCost == true)
				{
					return CostItem.CostItemTypes.Finance;
				}
				else if (this.IsBasedOnJobPrice == true)
				{
					return CostItem.CostItemTypes.BusinessTax;
				}
				else if (this.IsBasedOnManHours == true)
				{
					return CostItem.CostItemTypes.DependentManHours;
				}
				else if (this.IsBasedOnResourceUtilization == true)
				{
					return CostItem.CostItemTypes.DependentResourceUtilization;
				}
				else if (this.IsBasedOnAssemblyUtilization == true)
				{
					return CostItem.CostItemTypes.DependentAssemblyUtilization;
				}

				return CostItem.CostItemTypes.CostItem;
			}
		}

		public NewDependentCostItemDialog(Job job)
		{
			this.Job = job;
			// These handlers are registered before the form is shown and stay attached until
			// OnFormClosing removes them for the same Job.
			CostItemFactory.GetFactory().AddBusinessObjectsCreatedEventHandler(job, this.HandleCostItemsCreated);
			CostItemFactory.GetFactory().AddBusinessObjectsDeletedEventHandler(job, this.HandleCostItemsDeleted);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.UpdatePredefinedChoices();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			CostItemFactory.GetFactory().RemoveBusinessObjectsCreatedEventHandler(this.Job, this.HandleCostItemsCreated);
			CostItemFactory.GetFactory().RemoveBusinessObjectsDeletedEventHandler(this.Job, this.HandleCostItemsDeleted);
			base.OnFormClosing(e);
		}

		private void HandleCostItemsCreated(BusinessObjectsCreatedEventArgs arg)
		{
			// Objects that are not cost items, or whose predefined ID is not listed, are ignored.
			// The refresh is queued with GuiThreadInvoker.BeginInvoke, so the handler returns
			// without waiting for it.
			if (arg.CreatedArgsList.OfType<BusinessObjectCreatedEventArgs>().Any(e => (e.CreatedObject is CostItem) && mPredefinedIdsToCheck.Contains(((CostItem)e.CreatedObject).PredefinedID)) == true)
			{
				GuiThreadInvoker.BeginInvoke(new Action(this.UpdatePredefinedChoices));
			}
		}

		private void HandleCostItemsDeleted(BusinessObjectsDeletedEventArgs arg)
		{
			if (arg.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>().Any(e => (e.DeletedObject is CostItem) && mPredefinedIdsToCheck.Contains(((CostItem)e.DeletedObject).PredefinedID)) == true)
			{
				GuiThreadInvoker.BeginInvoke(new Action(this.UpdatePredefinedChoices));
			}
		}

		private void UpdatePredefinedChoices()
		{
			// The lock spans both lookups, and the finally block releases it even if a lookup
			// throws.
			BusinessObjectFactory.LockBusinessObjectThread();

			try
			{
				// Each choice stays enabled only while the job has no cost item with the matching
				// predefined ID, so at most one such item is offered per job.
				this.rbJobPrice.Enabled = CostItemFactory.GetFactory().GetCostItemFromPredefinedId(this.Job, CostItem.PredefinedItemIds.BusinessTax) == null;
				this.rbJobFinanceCost.Enabled = CostItemFactory.GetFactory().GetCostItemFromPredefinedId(this.Job, CostItem.PredefinedItemIds.Finance) == null;

				// Bond table is only ever disabled here and is never re-enabled by this method.
				if (this.Job.IsLibraryJob == true)
				{
					this.rbBondTable.Enabled = false;
				}
			}
			finally
			{
				BusinessObjectFactory.UnlockBusinessObjectThread();
			}
		}
	}
}
