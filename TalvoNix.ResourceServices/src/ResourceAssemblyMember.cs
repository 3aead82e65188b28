/*
 * Joins one resource to one assembly, with a per-assembly quantity, a row number and a cost
 * driver. The member stores no unit or currency of its own. DefaultUnitOfMeasureProvider and
 * DefaultCurrencyProvider return the resource, and CurrencyUID reads the resource's value.
 * GetLikeInstance finds the matching member in another job in three steps: it maps the assembly,
 * then the resource, then scans that assembly's members for the resource.
 */
using System;
using System.Data;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A resource of an assembly and its quantity per the assembly's quantity; its unit of measure
	/// and currency are the resource's.
	/// </summary>
	[Serializable]
	public class ResourceAssemblyMember : BusinessObject
	{
		protected internal ResourceAssemblyMember()
		{
		}

		/// <summary>
		/// The cost driver is copied from the resource once, here; later changes to the resource's
		/// driver do not reach this column.
		/// </summary>
		protected internal ResourceAssemblyMember(Job job, ResourceAssembly assembly, Resource resource, ResourceAssemblyMemberFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("ResourceAssemblyUID", assembly.UID);
			SetColumnValueDirect("ResourceUID", resource.UID);
			SetColumnValueDirect("CostDriverUID", resource.CostDriverUID);
		}

		protected internal ResourceAssemblyMember(Job job, object[] columnValues, ResourceAssemblyMemberFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The member of the like resource in the like assembly of the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// A parent passed in as an assembly is used as is; otherwise the member's own assembly
			// is looked up and mapped, and ?. turns a missing one into null.
			ResourceAssembly assembly = (parent as ResourceAssembly)
				?? (ResourceAssembly) ResourceAssemblyFactory.GetFactory().GetResourceAssembly(mJob, ResourceAssemblyUID)?.GetLikeInstance(job, null);
			Resource resource = (Resource) GetResource()?.GetLikeInstance(job, null);
			// When either the assembly or the resource has no counterpart in the target job, no
			// member can match.
			if (assembly == null || resource == null)
			{
				return null;
			}

			// The factory always creates a new member, so a resource can appear twice in one
			// assembly; in that case the first member listed is returned.
			foreach (ResourceAssemblyMember member in ((ResourceAssemblyMemberFactory) mFactory).GetResourceAssemblyMembers(job, assembly))
			{
				if (member.ResourceUID == resource.UID)
				{
					return member;
				}
			}
			return null;
		}

		public Resource GetResource()
		{
			// Resolved from ResourceUID on every call; nothing is cached.
			return ResourceFactory.GetFactory().GetResource(mJob, ResourceUID);
		}

		public override BusinessObject DefaultUnitOfMeasureProvider
		{
			get { return GetResource(); }
		}

		public override BusinessObject DefaultCurrencyProvider
		{
			get { return GetResource(); }
		}

		public override Guid CurrencyUID
		{
			// Guid.Empty when the resource cannot be found; the setter discards writes, so the
			// currency always comes from the resource.
			get { return GetResource()?.CurrencyUID ?? Guid.Empty; }
			set { }
		}

		public CostDriver CostDriver
		{
			get { return CostDriverFactory.GetFactory().GetCostDriver(mJob, CostDriverUID); }
		}

		/// <summary>
		/// The owning assembly and the member's main relation; the member factory lists members by
		/// this column.
		/// </summary>
		[DatabaseColumn("ResourceAssemblyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.ResourceAssemblyFactory", IsOwner = true, IsMainRelation = true)]
		public Guid ResourceAssemblyUID
		{
			get { return GetColumnGuid("ResourceAssemblyUID"); }
			set { SetColumnValueDirect("ResourceAssemblyUID", value); }
		}

		[DatabaseColumn("ResourceUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0, FactoryName = "TalvoNix.ResourceServices.ResourceFactory", IsDisplayField = true)]
		public Guid ResourceUID
		{
			get { return GetColumnGuid("ResourceUID"); }
			set { SetColumnValueDirect("ResourceUID", value); }
		}

		/// <summary>
		/// Set by the member factory right after creation to the assembly's member count at that
		/// moment.
		/// </summary>
		[DatabaseColumn("RowNumber", SqlDbType.Int, 4, HumanReadableIndex = 0.5f)]
		public int RowNumber
		{
			get { return GetColumnInt("RowNumber"); }
			set { SetColumnValueDirect("RowNumber", value); }
		}

		[DatabaseColumn("Quantity", SqlDbType.Float, 8, HumanReadableIndex = 1, DecimalPrecision = DecimalPrecision.Two)]
		[ViewDependentColumn("Quantity", ViewDependency.UnitOfMeasure)]
		public Quantity Quantity
		{
			get { return GetColumnQuantity("Quantity"); }
			set { SetColumnValueDirect("Quantity", value); }
		}

		[DatabaseColumn("CostDriverUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 2, FactoryName = "TalvoNix.ResourceServices.CostDriverFactory")]
		public Guid CostDriverUID
		{
			get { return GetColumnGuid("CostDriverUID"); }
			set { SetColumnValueDirect("CostDriverUID", value); }
		}
	}
}
