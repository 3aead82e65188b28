using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Tells what a copy, move or insert of cost items (or employments) is about to do and asks
	/// which of their quantities, pay rules and default properties are adjusted to the new place
	/// instead of kept. Only the questions that apply are shown; an answer not asked stays at its
	/// default, which is also what the caller uses when the dialog is no longer shown.
	/// </summary>
	public partial class CostItemCopyInformationDialog : HDBaseForm
	{
		/// <summary>
		/// Words the message and the questions for cost items copied or moved (by the action) to
		/// the proposed parent.
		/// </summary>
		public CostItemCopyInformationDialog(CostItem costItem, CostItem proposedParent,
			BusinessObjectFactory.InsertActionFlags action, bool showQuantities, bool showPayRules,
			bool showDefaultProperties, bool keepDefaultProperties)
			: this(CostItemFactory.GetFactory().GetActionPrompt(costItem, proposedParent, action, true),
				true, showQuantities, showPayRules, showDefaultProperties, true, keepDefaultProperties)
		{
			CostItemFactory factory = CostItemFactory.GetFactory();
			chkAdjustQuantities.Text = factory.GetAdjustQuantityQuestion(action);
			chkAdjustPayRules.Text = factory.GetAdjustPayRulesQuestion(action);
			chkAdjustDefaultProperties.Text = factory.GetAdjustDefaultPropertiesQuestion(action);
		}

		public CostItemCopyInformationDialog(string message, bool keepQuantities, bool showQuantities,
			bool showPayRules, bool showDefaultProperties, bool keepPayRules, bool keepDefaultProperties)
		{
			InitializeComponent();
			lblMessage.Text = message;
			chkAdjustQuantities.Checked = !keepQuantities;
			chkAdjustQuantities.Visible = showQuantities;
			chkAdjustPayRules.Checked = !keepPayRules;
			chkAdjustPayRules.Visible = showPayRules;
			chkAdjustDefaultProperties.Checked = !keepDefaultProperties;
			chkAdjustDefaultProperties.Visible = showDefaultProperties;
		}

		public bool NeverShowAgain
		{
			get { return chkNeverShowAgain.Checked; }
			set { chkNeverShowAgain.Checked = value; }
		}

		public bool KeepOriginalQuantities
		{
			get { return !chkAdjustQuantities.Checked; }
		}

		public bool KeepOriginalPayRules
		{
			get { return !chkAdjustPayRules.Checked; }
		}

		public bool KeepOriginalDefaultProperties
		{
			get { return !chkAdjustDefaultProperties.Checked; }
		}
	}
}
