using DevExpress.XtraGrid.Columns;

namespace TalvoNix.JobServices
{
	// A client can use this event to allow or disallow a particular change from
	// occurring on the specified business object. 
	//
	// sender - Will always reference the IHDObjectView that raised the event.
	public delegate bool CancelSetRowValueHandler(IHDObjectView sender, int rowHandle, int columnHandle, object newValue);
}
