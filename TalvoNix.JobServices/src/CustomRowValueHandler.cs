namespace TalvoNix.JobServices
{
	// CustomRowValueHandler
	//
	// This handler allows an IHDObjectView consumer to override the behavior
	// of getting a cell value from a view.
	// 
	// businessObject - The business object with respect to the cell value is being fetched.
	// columnName - The name of the column for which the cell value is being fetched.
	// [Out] handled - True if the callback handled the fetching of the cell else False.
	// Returns the value to be used in place of the normal cell value.
	public delegate object CustomRowValueHandler(BusinessObject businessObject, string columnName, out bool handled);
}
