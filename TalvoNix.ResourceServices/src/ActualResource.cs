/*
 * Maps one row of the ActualResources table to typed properties, each reading or writing its
 * column by name through GetColumn* and SetColumnValueDirect. The parameterless constructor serves
 * as the prototype ActualResourceFactory.Initialize registers. The second constructor fills a new
 * record, and the third wraps a stored row. Guid columns link the row to its resource, payroll
 * code, timesheet add-ons and user tags. IsValidResource checks that a linked resource's kind fits
 * ActualResourceType.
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
	/// A real person or machine that timesheets are kept for (an employee, a piece of equipment),
	/// paid or costed as its resource.
	/// </summary>
	[Serializable]
	public class ActualResource : BusinessObject
	{
		protected internal ActualResource()
		{
		}

		protected internal ActualResource(Job job, string identificationNumber, ActualResourceTypes actualResourceType, ActualResourceFactory factory) : base(job, factory)
		{
			// A new record gets its identification number and its type stored as an int, and it
			// starts active.
			SetColumnValueDirect("IdentificationNumber", identificationNumber);
			SetColumnValueDirect("ActualResourceType", (int) actualResourceType);
			SetColumnValueDirect("IsActive", true);
		}

		protected internal ActualResource(Job job, object[] columnValues, ActualResourceFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The actual resource with the same identification number in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// A deleted object has no like instance. Otherwise the match in the other job is found
			// by IdentificationNumber, the column marked unique below.
			return IsDeleted ? null : mFactory.GetBusinessObject(job, "IdentificationNumber", IdentificationNumber);
		}

		public override string ToString()
		{
			// A null identification number displays as an empty string.
			return IdentificationNumber ?? string.Empty;
		}

		public Resource Resource
		{
			// Resolved through ResourceFactory on every read, so it follows any later change to
			// ResourceUID.
			get { return ResourceFactory.GetFactory().GetResource(mJob, ResourceUID); }
		}

		/// <summary>
		/// Whether the resource fits this actual resource: people are labor, machines are
		/// equipment.
		/// </summary>
		public bool IsValidResource(Resource resource)
		{
			if (resource == null)
			{
				return false;
			}

			// Only Equipment (2) requires IEquipmentResource. Employee and Labor (both 1),
			// SubcontractorEmployee (3) and any undefined stored value all fall to default and
			// require LaborResource. For example, a type-3 record given an equipment resource
			// returns false.
			switch (ActualResourceType)
			{
				case ActualResourceTypes.Equipment:
					return resource is IEquipmentResource;
				default:
					return resource is LaborResource;
			}
		}

		/// <summary>
		/// Required and unique. GetLikeInstance and the factory's lookup and GetCommand all key on
		/// this column.
		/// </summary>
		[DatabaseColumn("IdentificationNumber", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsNullAllowed = false, IsUnique = true, IsDisplayField = true, IsUniqueDescriptor = true)]
		public string IdentificationNumber
		{
			get { return GetColumnString("IdentificationNumber"); }
			set { SetColumnValueDirect("IdentificationNumber", value); }
		}

		[DatabaseColumn("Name", SqlDbType.NVarChar, 100, HumanReadableIndex = 0.1f)]
		public string Name
		{
			get { return GetColumnString("Name"); }
			set { SetColumnValueDirect("Name", value); }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 260, HumanReadableIndex = 0.2f)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		[DatabaseColumn("ActualResourceType", SqlDbType.Int, 4, HumanReadableIndex = 0.3f, IsEnumeration = true)]
		public ActualResourceTypes ActualResourceType
		{
			// The stored int is cast without a check, so a value outside the enum comes back as an
			// undefined ActualResourceTypes value.
			get { return (ActualResourceTypes) GetColumnInt("ActualResourceType"); }
			set { SetColumnValueDirect("ActualResourceType", (int) value); }
		}

		[DatabaseColumn("ResourceUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.4f, FactoryName = "TalvoNix.ResourceServices.ResourceFactory")]
		public Guid ResourceUID
		{
			get { return GetColumnGuid("ResourceUID"); }
			set { SetColumnValueDirect("ResourceUID", value); }
		}

		[DatabaseColumn("PayrollCodeUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.5f, FactoryName = "TalvoNix.JobServices.PayrollCodeFactory")]
		public Guid PayrollCodeUID
		{
			get { return GetColumnGuid("PayrollCodeUID"); }
			set { SetColumnValueDirect("PayrollCodeUID", value); }
		}

		[DatabaseColumn("TimesheetAddOn1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.6f, FactoryName = "TalvoNix.ResourceServices.TimesheetAddOnFactory")]
		public Guid TimesheetAddOn1UID
		{
			get { return GetColumnGuid("TimesheetAddOn1UID"); }
			set { SetColumnValueDirect("TimesheetAddOn1UID", value); }
		}

		[DatabaseColumn("TimesheetAddOn2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.7f, FactoryName = "TalvoNix.ResourceServices.TimesheetAddOnFactory")]
		public Guid TimesheetAddOn2UID
		{
			get { return GetColumnGuid("TimesheetAddOn2UID"); }
			set { SetColumnValueDirect("TimesheetAddOn2UID", value); }
		}

		[DatabaseColumn("TimesheetAddOn3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.8f, FactoryName = "TalvoNix.ResourceServices.TimesheetAddOnFactory")]
		public Guid TimesheetAddOn3UID
		{
			get { return GetColumnGuid("TimesheetAddOn3UID"); }
			set { SetColumnValueDirect("TimesheetAddOn3UID", value); }
		}

		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.91f, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag1UID
		{
			get { return GetColumnGuid("UserTag1UID"); }
			set { SetColumnValueDirect("UserTag1UID", value); }
		}

		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.92f, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag2UID
		{
			get { return GetColumnGuid("UserTag2UID"); }
			set { SetColumnValueDirect("UserTag2UID", value); }
		}

		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.93f, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag3UID
		{
			get { return GetColumnGuid("UserTag3UID"); }
			set { SetColumnValueDirect("UserTag3UID", value); }
		}

		/// <summary>
		/// Set true by the creating constructor. ActualResourceFactory's active filter and
		/// ValidateActualResourceIsActive test this column.
		/// </summary>
		[DatabaseColumn("IsActive", SqlDbType.Bit, 1, HumanReadableIndex = 1)]
		public bool IsActive
		{
			get { return GetColumnBool("IsActive"); }
			set { SetColumnValueDirect("IsActive", value); }
		}

		[DatabaseColumn("Note", SqlDbType.NVarChar, 4000, HumanReadableIndex = 1.1f)]
		public string Note
		{
			get { return GetColumnString("Note"); }
			set { SetColumnValueDirect("Note", value); }
		}
	}
}
