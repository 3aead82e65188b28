namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The designer base of the cost item record window (CostItemDialog). It stands here, not
	/// beside its dialog, because the options window looks for open cost item windows by it.
	/// </summary>
	public partial class CostItemRecordForm : HDBaseForm
	{
	}
}
