using System;
using System.Collections.Generic;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// One category of the cost breakdown (Labor, Labor Base, Owned Equipment, ...). Categories form
	/// a tree under the total (index 0); costs are kept in arrays indexed by <see cref="Index"/>
	/// (see <see cref="CostCategoryManager"/>).
	/// </summary>
	[Serializable]
	public class CostCategory
	{
		/// <summary>Prefix of the name of the catch-all child of a category ("Undefined Labor").</summary>
		public const string OtherNamePrefix = "Undefined ";

		private readonly int mUID;
		private readonly string mName;
		private readonly string mCaption;
		private readonly CostCategory mParent;
		private readonly List<CostCategory> mChildren = new List<CostCategory>();
		private readonly List<Determinant> mDeterminants = new List<Determinant>();
		private int mIndex;

		public CostCategory(int uid, string name, string caption, CostCategory parent)
		{
			mUID = uid;
			mName = name.Trim();
			mCaption = caption;
			mParent = parent;

			if (parent != null)
				parent.mChildren.Add(this);
		}

		/// <summary>The key of the category in the CostCategoriesAndDeterminants table.</summary>
		public int UID
		{
			get { return mUID; }
		}

		/// <summary>The position of the category's value in the cost arrays.</summary>
		public int Index
		{
			get { return mIndex; }
			internal set { mIndex = value; }
		}

		/// <summary>The stored (English) name, by which the program looks categories up.</summary>
		public string Name
		{
			get { return mName; }
		}

		/// <summary>The caption shown to the user: the customized caption, else the name.</summary>
		public string Caption
		{
			get { return string.IsNullOrEmpty(mCaption) ? mName : mCaption; }
		}

		public CostCategory Parent
		{
			get { return mParent; }
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<CostCategory> Children
		{
			get { return mChildren.AsReadOnly(); }
		}

		public bool HasChildren
		{
			get { return mChildren.Count > 0; }
		}

		/// <summary>
		/// True for an equipment category that a machine's idle (overtime) hours are charged to: one
		/// outside the operation branches ("OE Operation", "RE Operation"), which take the running
		/// (double time) hours. Used to cost timesheet machine hours.
		/// </summary>
		public bool IsIdleEquipmentCategory
		{
			get
			{
				for (CostCategory category = this; category != null; category = category.Parent)
				{
					if (category.Name == "OE Operation" || category.Name == "RE Operation")
						return false;
				}
				return true;
			}
		}

		/// <summary>
		/// The catch-all child that takes a value entered on this category as a whole ("Undefined
		/// Labor" under Labor, "Undefined Total" under the total); null when there is none.
		/// </summary>
		public CostCategory Other
		{
			get
			{
				foreach (CostCategory child in mChildren)
				{
					if (child.mName.StartsWith(OtherNamePrefix, StringComparison.OrdinalIgnoreCase))
						return child;
				}

				return null;
			}
		}

		public IList<Determinant> Determinants
		{
			get { return mDeterminants.AsReadOnly(); }
		}

		internal void AddDeterminant(Determinant determinant)
		{
			mDeterminants.Add(determinant);
		}

		public override string ToString()
		{
			return Caption;
		}
	}
}
