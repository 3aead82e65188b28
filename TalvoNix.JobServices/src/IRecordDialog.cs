namespace TalvoNix.JobServices
{
	// IRecordDialog
	// 
	// Implement this interface on record dialog clients that need to listen to
	// RecordDialogController events on a per-record dialog basis.
	// 
	public interface IRecordDialog
	{
		/// <summary>
		/// Called with the controller so the dialog can listen to its events.
		/// </summary>
		void Init(RecordDialogController controller);
	}
} // namespace
