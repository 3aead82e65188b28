namespace TalvoNix.JobServices
{
	// IQuoteableRecordDialog
	//
	// Implement this interface to support a type of record dialog that may have cost
	// source tabs.
	// 
	public interface IQuoteableRecordDialog
	{
		// Selects the tab of the specified cost source in the record dialog.
		void SetSelectedCostSourceTab(CostSource costSource);
	}	// interface IQuoteableRecordDialog
}
