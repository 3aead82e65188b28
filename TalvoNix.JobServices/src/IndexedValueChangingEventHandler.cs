namespace TalvoNix.JobServices
{
	// IndexedValueChangingEventHandler
	//
	// This delegate is the type of event handler that BusinessObject clients may register to receive some event when a
	// indexed value is changing. An example of an indexed value changing would be a matrix of quote prices where the one dimension
	// of the matrix is Seller BusinessObjects and Quotable BusinessObjects is the other.
	// 
	public delegate void IndexedValueChangingEventHandler(object sender, IndexedValueChangingEventArgs e);
}
