namespace TalvoNix.PayItemServices
{
	// Column names of PBSItemFactory that its callers refer to through constants.
	public partial class PBSItemFactory
	{
		public const string FIELD_PBSItems_Description = "Description";
	}
}
