/*
 * Holds one row of the ResourceAssemblies table as a business object. Each property reads or
 * writes one named column through the base class's typed column accessors, and its DatabaseColumn
 * attribute gives the column's SQL type, size, display order and the factory its Guid refers to.
 * The members are not kept on the object: Members asks ResourceAssemblyMemberFactory for them by
 * this assembly's UID each time it is read. NeedsRefresh is an in-memory flag that the member
 * factory sets when it adds a member. GetLikeInstance uses the unique Code to find the matching
 * assembly in another job.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A resource assembly (a crew, a spread): resources in given quantities per quantity of the
	/// assembly.
	/// </summary>
	[Serializable]
	public class ResourceAssembly : BusinessObject
	{
		/// <summary>
		/// Kept in the object only; no DatabaseColumn maps it, so it is not among the row's column
		/// values.
		/// </summary>
		private bool mNeedsRefresh;

		/// <summary>
		/// Parameterless form that ResourceAssemblyFactory.Initialize passes to Init as the
		/// factory's prototype.
		/// </summary>
		protected internal ResourceAssembly()
		{
		}

		/// <summary>
		/// Used by the factory's CreateCommand for a new assembly; the code goes straight into the
		/// Code column.
		/// </summary>
		protected internal ResourceAssembly(Job job, string code, ResourceAssemblyFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Code", code);
		}

		/// <summary>
		/// Wraps the column values of a row already in the table;
		/// ResourceAssemblyFactory.CreateExistingBusinessObject calls it.
		/// </summary>
		protected internal ResourceAssembly(Job job, object[] columnValues, ResourceAssemblyFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The assembly with the same code in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// Code is the unique column, so it identifies the same assembly across jobs; a deleted
			// assembly maps to null.
			return IsDeleted ? null : mFactory.GetBusinessObject(job, "Code", Code);
		}

		public override string ToString()
		{
			// A null Code displays as empty text rather than failing.
			return Code ?? string.Empty;
		}

		/// <summary>The members of the assembly (ResourceAssemblyMember).</summary>
		public ArrayList Members
		{
			// Each get queries the member factory by this assembly's UID, so keep the result when
			// it is used more than once.
			get { return ResourceAssemblyMemberFactory.GetFactory().GetResourceAssemblyMembers(mJob, this); }
		}

		/// <summary>
		/// Set when the members changed, until the employments of the assembly were brought in
		/// line.
		/// </summary>
		public bool NeedsRefresh
		{
			get { return mNeedsRefresh; }
			// ResourceAssemblyMemberFactory.CreateResourceAssemblyMember sets this to true before
			// it creates the member.
			set { mNeedsRefresh = value; }
		}

		/// <summary>
		/// Required, unique, at most 50 characters, and the field shown for the assembly.
		/// </summary>
		[DatabaseColumn("Code", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsNullAllowed = false, IsUnique = true, IsDisplayField = true, IsUniqueDescriptor = true)]
		public string Code
		{
			get { return GetColumnString("Code"); }
			set { SetColumnValueDirect("Code", value); }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 1000, HumanReadableIndex = 0.5f)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		/// <summary>
		/// The assembly's own quantity, which member quantities are per; its display depends on the
		/// unit of measure.
		/// </summary>
		[DatabaseColumn("Quantity", SqlDbType.Float, 8, HumanReadableIndex = 1, DecimalPrecision = DecimalPrecision.Two)]
		[ViewDependentColumn("Quantity", ViewDependency.UnitOfMeasure)]
		public Quantity Quantity
		{
			get { return GetColumnQuantity("Quantity"); }
			set { SetColumnValueDirect("Quantity", value); }
		}

		/// <summary>
		/// Marked as the unit-of-measure column, unlike AlternateUnitOfMeasureUID, which also has
		/// no HumanReadableIndex.
		/// </summary>
		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 2, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsUnitOfMeasureColumn = true)]
		public override Guid UnitOfMeasureUID
		{
			get { return GetColumnGuid("UnitOfMeasureUID"); }
			set { SetColumnValueDirect("UnitOfMeasureUID", value); }
		}

		[DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
		public override Guid AlternateUnitOfMeasureUID
		{
			get { return GetColumnGuid("AlternateUnitOfMeasureUID"); }
			set { SetColumnValueDirect("AlternateUnitOfMeasureUID", value); }
		}

		/// <summary>
		/// Marked as the currency column and resolved through CurrencyFactory.
		/// </summary>
		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 3, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get { return GetColumnGuid("CurrencyUID"); }
			set { SetColumnValueDirect("CurrencyUID", value); }
		}

		/// <summary>
		/// Refers to a ResourceFile, whose unique Description names it.
		/// </summary>
		[DatabaseColumn("ResourceFileUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 4, FactoryName = "TalvoNix.ResourceServices.ResourceFileFactory")]
		public Guid ResourceFileUID
		{
			get { return GetColumnGuid("ResourceFileUID"); }
			set { SetColumnValueDirect("ResourceFileUID", value); }
		}

		/// <summary>
		/// The indices 4.1 to 4.3 place the wage zone, category and area right after the resource
		/// file in display order.
		/// </summary>
		[DatabaseColumn("WageZoneUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 4.1f, FactoryName = "TalvoNix.ResourceServices.WageZoneFactory")]
		public Guid WageZoneUID
		{
			get { return GetColumnGuid("WageZoneUID"); }
			set { SetColumnValueDirect("WageZoneUID", value); }
		}

		[DatabaseColumn("OrganizationalCategoryUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 4.2f, FactoryName = "TalvoNix.ResourceServices.OrganizationalCategoryFactory")]
		public Guid OrganizationalCategoryUID
		{
			get { return GetColumnGuid("OrganizationalCategoryUID"); }
			set { SetColumnValueDirect("OrganizationalCategoryUID", value); }
		}

		[DatabaseColumn("GeographicAreaUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 4.3f, FactoryName = "TalvoNix.ResourceServices.GeographicAreaFactory")]
		public Guid GeographicAreaUID
		{
			get { return GetColumnGuid("GeographicAreaUID"); }
			set { SetColumnValueDirect("GeographicAreaUID", value); }
		}

		/// <summary>
		/// The three tags all point at rows of UserTagFactory, and their indices 5.1 to 5.3 keep
		/// them together.
		/// </summary>
		[DatabaseColumn("Tag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 5.1f, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid Tag1UID
		{
			get { return GetColumnGuid("Tag1UID"); }
			set { SetColumnValueDirect("Tag1UID", value); }
		}

		[DatabaseColumn("Tag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 5.2f, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid Tag2UID
		{
			get { return GetColumnGuid("Tag2UID"); }
			set { SetColumnValueDirect("Tag2UID", value); }
		}

		[DatabaseColumn("Tag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 5.3f, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid Tag3UID
		{
			get { return GetColumnGuid("Tag3UID"); }
			set { SetColumnValueDirect("Tag3UID", value); }
		}

		/// <summary>
		/// Read-only column shown with two decimals; the public setter still writes the value
		/// directly.
		/// </summary>
		[DatabaseColumn("ManCount", SqlDbType.Float, 8, HumanReadableIndex = 6, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public double ManCount
		{
			get { return GetColumnDouble("ManCount"); }
			set { SetColumnValueDirect("ManCount", value); }
		}

		[DatabaseColumn("EquipmentCount", SqlDbType.Float, 8, HumanReadableIndex = 6.1f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public double EquipmentCount
		{
			get { return GetColumnDouble("EquipmentCount"); }
			set { SetColumnValueDirect("EquipmentCount", value); }
		}

		/// <summary>
		/// Unlike the hour totals, this count is a Quantity whose display depends on the unit of
		/// measure.
		/// </summary>
		[DatabaseColumn("UtilizationCount", SqlDbType.Float, 8, HumanReadableIndex = 7, IsReadOnly = true)]
		[ViewDependentColumn("UtilizationCount", ViewDependency.UnitOfMeasure)]
		public Quantity UtilizationCount
		{
			get { return GetColumnQuantity("UtilizationCount"); }
			set { SetColumnValueDirect("UtilizationCount", value); }
		}

		[DatabaseColumn("UtilizationHours", SqlDbType.Float, 8, HumanReadableIndex = 7.1f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public double UtilizationHours
		{
			get { return GetColumnDouble("UtilizationHours"); }
			set { SetColumnValueDirect("UtilizationHours", value); }
		}

		/// <summary>
		/// Read-only and has no HumanReadableIndex, unlike UtilizationHours.
		/// </summary>
		[DatabaseColumn("UtilizationHoursFromDependents", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public double UtilizationHoursFromDependents
		{
			get { return GetColumnDouble("UtilizationHoursFromDependents"); }
			set { SetColumnValueDirect("UtilizationHoursFromDependents", value); }
		}

		/// <summary>
		/// ResourceAssemblyFactory.GetJobDefaultMaintenanceLaborAssembly returns the first assembly
		/// with this bit set when several have it.
		/// </summary>
		[DatabaseColumn("IsJobDefaultMaintenanceLaborAssembly", SqlDbType.Bit, 1, HumanReadableIndex = 8)]
		public bool IsJobDefaultMaintenanceLaborAssembly
		{
			get { return GetColumnBool("IsJobDefaultMaintenanceLaborAssembly"); }
			set { SetColumnValueDirect("IsJobDefaultMaintenanceLaborAssembly", value); }
		}
	}
}
