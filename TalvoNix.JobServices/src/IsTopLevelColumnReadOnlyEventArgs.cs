using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;

namespace TalvoNix.JobServices
{
	/// <summary>
	///		Contains arguments for the IsTopLevelColumnReadOnly event
	/// </summary>
	//  ****************************************
	//  Class: IsTopLevelColumnReadOnlyEventArgs
	//  ****************************************
	public class IsTopLevelColumnReadOnlyEventArgs : ColumnChangedEventArgs
	{
		/// <summary>
		///		Constructer
		/// </summary>
		/// <param name="column"></param>
		public IsTopLevelColumnReadOnlyEventArgs( TreeListColumn column )
			:
			base( column )
		{}

		/// <summary>
		///		True if the column is read-only on the top-level attribute grid
		/// </summary>
		public bool IsReadOnly { set; get; }
	}
}
