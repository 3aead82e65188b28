/*
 * Supplies the Excel format and display currency for a grid cell during export; summaryItem
 * defaults to false.
 */
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	public interface IExcelExportFormatProvider
	{
		string GetExcelFormat(GridViewEx view, object row, string columnName);
		ICurrency GetDisplayCurrency(GridViewEx view, object row, string columnName, bool summaryItem=false);
	}
}
