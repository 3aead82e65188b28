namespace TalvoNix.JobServices
{
	// FixedColumn
	//
	// It specifies whether a column should be displayed frozen left,
	// frozen right, or non-frozen in a grid control.
	// 
	public enum FixedColumn
	{
		/// <summary>
		/// None means the column scrolls normally.
		/// </summary>
		None,
		Left,
		Right,
		DefaultGroup,
		Hide,
		OnSelectAndClear,
		Width,
		PrintAndExport,
	} // enum FixedColumn
}
