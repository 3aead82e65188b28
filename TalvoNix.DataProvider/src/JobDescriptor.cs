/*
 * Defines the job-list and single-job XML payloads. JobList holds JobDescriptor entries as
 * repeated Project elements, and each entry describes a job only through XML attributes.
 * JobResponse carries one job's code and SaveId as attributes and its related records as flat
 * repeated child elements. JobResponse shares the "JobResponse" table name with GlobalResponse but
 * is tagged EntityFlags.Project.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using System.Windows;

namespace TalvoNix.DataProvider
{
	[MappedTable("JobInfo", Entities=EntityFlags.ProjectList)]
	public class JobDescriptor
	{
		[XmlAttribute] public string Code
		{ set; get; }

		[XmlAttribute] public string Description
		{ set; get; }

		/// <summary>
		/// Parsed as a Guid, so an attribute that is not a valid Guid makes deserialization fail;
		/// JobData.UID is a string instead.
		/// </summary>
		[XmlAttribute] public Guid UID
		{ set; get; }

		[XmlAttribute] public int SaveId
		{ set; get; }

		/// <summary>
		/// Every tag slot here is a string, even those JobData types as UserTagData, dates or a
		/// double.
		/// </summary>
		[XmlAttribute] public string Tag1
		{ set; get; }

		[XmlAttribute] public string Tag2
		{ set; get; }

		[XmlAttribute] public string Tag3
		{ set; get; }

		// Missing Tag4

		[XmlAttribute] public string Tag5
		{ set; get; }

		[XmlAttribute] public string Tag6
		{ set; get; }

		[XmlAttribute] public string Tag7
		{ set; get; }

		[XmlAttribute] public string Tag8
		{ set; get; }

		[XmlAttribute] public string Tag9
		{ set; get; }

		[XmlAttribute] public string Tag10
		{ set; get; }

		[XmlAttribute] public string Tag11
		{ set; get; }

		[XmlAttribute] public string Tag12
		{ set; get; }

		[XmlAttribute] public string Tag13
		{ set; get; }

		// Missing Tag14 thru Tag23

		[XmlAttribute] public string Tag24
		{ set; get; }
	}

	/// <summary>
	/// Has no mapping attribute and only wraps the list for XML. Each item is written as a Project
	/// element, with no wrapper element around the list.
	/// </summary>
	public class JobList
	{
		[XmlElement(ElementName="Project")] public List<JobDescriptor> Jobs
		{ set; get; }
	}

	/// <summary>
	/// Code and SaveId are attributes here, while JobData writes them as elements.
	/// </summary>
	[MappedTable("JobResponse", Entities=EntityFlags.Project)]
	public class JobResponse
	{
		[XmlAttribute] public string Code
		{ set; get; }

		[XmlAttribute] public int SaveId
		{ set; get; }

		// This cannot be mapped to database,
		// and is always collected on the fly
		public JobData JobProperties
		{ set; get; }

		// This is already a root
		[XmlElement(ElementName="CostItem")] public CostItemData RootCostItem
		{ set; get; }

		/// <summary>
		/// These are top-level pay items; each PayItemData can nest further PayItem elements
		/// through its own PayItems list.
		/// </summary>
		[XmlElement(ElementName="PayItem")] public List<PayItemData> PayItems
		{ set; get; }

		[XmlElement(ElementName="Fuel")] public List<FuelData> Fuels
		{ set; get; }

		[XmlElement(ElementName="Commitment")] public List<CommitmentData> Commitments
		{ set; get; }

		[XmlElement(ElementName="CommitmentDetail")] public List<CommitmentDetailData> CommitmentDetails
		{ set; get; }

		[XmlElement(ElementName="Resource")] public List<ResourceData> Resources
		{ set; get; }

		[XmlElement(ElementName="ResourceAssembly")] public List<ResourceAssemblyData> Assemblies
		{ set; get; }

		[XmlElement(ElementName="UnitOfMeasure")] public List<UnitOfMeasureData> UnitsOfMeasure
		{ set; get; }

		[XmlElement(ElementName="Currency")] public List<CurrencyData> Currencies
		{ set; get; }

		[XmlElement(ElementName="CostCurve")] public List<CostCurveData> CostCurves
		{ set; get; }

		[XmlElement(ElementName="Contact")] public List<ContactData> Contacts
		{ set; get; }

		[XmlElement(ElementName="Account")] public List<AccountData> Accounts
		{ set; get; }

		[XmlElement(ElementName="AccountUtilization")] public List<AccountUtilizationData> AccountUtilizations
		{ set; get; }

		[XmlElement(ElementName="ProgressItem")] public List<ProgressItemData> ProgressItems
		{ set; get; }

		[XmlElement(ElementName="Quote")] public List<QuoteData> Quotes
		{ set; get; }

		[XmlElement(ElementName="Change")] public List<ChangeData> Changes
		{ set; get; }

		[XmlElement(ElementName="UserTag")] public List<UserTagData> UserTags
		{ set; get; }
	}
}
