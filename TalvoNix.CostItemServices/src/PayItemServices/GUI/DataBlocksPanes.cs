namespace TalvoNix.PayItemServices.GUI.Data.View
{
	/// <summary>
	/// Names of the dock panels (data blocks) of the pay item window.
	/// </summary>
	public static class DataBlocksPanes
	{
		public const string ProposalRecap = "ProposalRecap";
		public const string Item_Recap = "Item_Recap";
	}
}
