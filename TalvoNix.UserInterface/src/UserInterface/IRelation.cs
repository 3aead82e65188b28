namespace TalvoNix.UserInterface
{
	/// <summary>
	/// A parent-child link between two data tables by column, as a grid shows master and detail
	/// rows (028 BusinessObjectRelation implements it; added by J).
	/// </summary>
	public interface IRelation
	{
		string RelationName { get; }
		string ParentTableName { get; }
		string ParentColumnName { get; }
		string ChildTableName { get; }
		string ChildColumnName { get; }
	}
}
