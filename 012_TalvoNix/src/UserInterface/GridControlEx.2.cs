using System.Collections.Generic;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The master-detail relations of the grid's data source (set with the data source), as the
	/// job services read them to find the tables shown in the detail views.
	/// </summary>
	public partial class GridControlEx
	{
		private readonly List<IRelation> mDataSourceRelations = new List<IRelation>();

		/// <summary>
		/// Shows the rows of a data source whose detail rows follow the given relations.
		/// </summary>
		public void SetDataSource(object dataSource, IRelation[] relations)
		{
			mDataSourceRelations.Clear();
			if (relations != null)
				mDataSourceRelations.AddRange(relations);
			SetDataSource(dataSource);
		}

		public int DataSourceRelationCount
		{
			get { return mDataSourceRelations.Count; }
		}

		public IRelation GetDataSourceRelation(int index)
		{
			return mDataSourceRelations[index];
		}
	}
}
