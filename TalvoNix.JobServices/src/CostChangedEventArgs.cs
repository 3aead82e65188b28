/*
 * Carries the scale, identifier, column name and new value of a changed cost to event handlers;
 * every value is set at construction and only read afterwards.
 */
using System;


using TalvoNix.DataAccess;

namespace TalvoNix.JobServices
{
	/// <summary> Create new args with for a direct material cost that has been changed. </summary>
	public class CostChangedEventArgs
	{

		private int mScale, mID;
		private CostCategory mCategory;
		private double mNewCost;
		private string mColumnName;

		/// <summary>
		/// Chains to the int constructor with the category's Index as the ID, then keeps the
		/// category itself; the other constructor leaves CostCategory null.
		/// </summary>
		public CostChangedEventArgs(int scale, CostCategory category, string columnName, double newCost)
			: this(scale, category.Index, columnName, newCost)
		{
			mCategory = category;
		}

		public CostChangedEventArgs(int scale, int id, string columnName, double newCost)
		{
			mScale = scale;
			mID = id;
			mNewCost = newCost;
			mColumnName = columnName;
		}

		public int Scale
		{
			get{return mScale;}
		}

		public int ID
		{
			get{return mID;}
		}

		public CostCategory CostCategory
		{
			get{return mCategory;}
		}

		public double NewCost
		{
			get{return mNewCost;}
		}

		public string ColumnName
		{
			get{return mColumnName;}
		}

	}
}
