using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Asks which of the cost types a cost item holds are split off into cost items of their own;
	/// only the types the item holds can be chosen.
	/// </summary>
	public partial class SplitCostItemByCostTypeDialog : HDBaseForm
	{
		public SplitCostItemByCostTypeDialog(CostItemFactory.CostTypes costTypesInCostItem)
		{
			InitializeComponent();
			chkLabor.Enabled = (costTypesInCostItem & CostItemFactory.CostTypes.Labor) != 0;
			chkEquipment.Enabled = (costTypesInCostItem & CostItemFactory.CostTypes.Equipment) != 0;
			chkMaterial.Enabled = (costTypesInCostItem & CostItemFactory.CostTypes.Material) != 0;
			chkOther.Enabled = (costTypesInCostItem & CostItemFactory.CostTypes.Other) != 0;
		}

		public CostItemFactory.CostTypes SelectedCostTypes
		{
			get
			{
				CostItemFactory.CostTypes selected = CostItemFactory.CostTypes.None;
				if (chkLabor.Checked)
					selected |= CostItemFactory.CostTypes.Labor;
				if (chkEquipment.Checked)
					selected |= CostItemFactory.CostTypes.Equipment;
				if (chkMaterial.Checked)
					selected |= CostItemFactory.CostTypes.Material;
				if (chkOther.Checked)
					selected |= CostItemFactory.CostTypes.Other;
				return selected;
			}
		}
	}
}
