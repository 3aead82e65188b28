namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Contains a method to convert a domain model column name to a humanized caption.
	/// </summary>
	public interface ICaptionProvider
	{
		/// <summary>
		/// Gets the localized field caption for a specific column.
		/// </summary>
		string GetFieldCaption(string fieldName);
	}
}
