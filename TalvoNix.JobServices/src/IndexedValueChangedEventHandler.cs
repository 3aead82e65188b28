namespace TalvoNix.JobServices
{
	// IndexedValueChangedEventHandler
	//
	// This delegate is the type of event handler that BusinessObject clients may register to receive some event when a 
	// indexed value has changed. An example of an indexed value would be a matrix of quote prices where the one dimension
	// of the matrix is Seller BusinessObjects and Quotable BusinessObjects is the other.
	// 
	public delegate void IndexedValueChangedEventHandler(object sender, IndexedValueChangedEventArgs e);
}
