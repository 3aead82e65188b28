using System;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// One kind of resource: its number in the ResourceType column, its name, the cost category
	/// whose branch its costs go to and the class the factory builds for it.
	/// </summary>
	public class ResourceType
	{
		public ResourceType(int id, string name, string costCategoryName, Type resourceClass)
		{
			ID = id;
			Name = name;
			CostCategoryName = costCategoryName;
			ResourceClass = resourceClass;
		}

		public int ID { get; }

		public string Name { get; }

		/// <summary>The name shown to the user.</summary>
		public string DisplayName
		{
			get { return Name; }
		}

		/// <summary>The place of the kind in lists: its number.</summary>
		public int DisplayOrder
		{
			get { return ID; }
		}

		/// <summary>The root of the cost category branch; null: the whole tree.</summary>
		public string CostCategoryName { get; }

		public Type ResourceClass { get; }

		public override string ToString()
		{
			return Name;
		}
	}
}
