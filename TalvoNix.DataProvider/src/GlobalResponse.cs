/*
 * Holds the job-independent lists: contacts, cost categories, field document types, resource types
 * and actual resources. XmlSerializer reads and writes each list as flat repeated elements. It
 * shares the "JobResponse" table name with JobResponse but is tagged EntityFlags.Global.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;

namespace TalvoNix.DataProvider
{
	[MappedTable("JobResponse", Entities = EntityFlags.Global)]
	public class GlobalResponse
	{
		[XmlElement(ElementName="Contact")] public List<ContactData> Contacts
		{ set; get; }

		[XmlElement(ElementName="CostCategory")] public List<CostCategoryData> CostCategories
		{ set; get; }

		[XmlElement(ElementName="FieldDataDocumentType")] public List<FieldDocumentTypeData> FieldDataDocumentTypes
		{ set; get; }

		[XmlElement(ElementName="ResourceType")] public List<ResourceTypeData> ResourceTypes
		{ set; get; }

		[XmlElement(ElementName="ActualResource")] public List<ActualResourceData> ActualResources
		{ set; get; }
	}
}
