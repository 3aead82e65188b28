/*
 * Holds one commitment header: dates, status text, contact and seller references, six user tags,
 * three user-defined strings and a list of detail lines. The detail lines are serialized as
 * repeated <CommitmentDetail> elements with no wrapper. There are no Specified flags here, so each
 * DateTime and the bool are always written to XML, and a date that was never set appears as
 * 0001-01-01.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{   
    [MappedTable("Commitments", Entities=EntityFlags.Project, IsPublic=true)]
    public class CommitmentData : BusinessObjectData
    {
        [MappedProperty(IsNullable=false)]
        public string UID { get; set; }

        [MappedProperty(IsNullable=false)]
        public string Code { get; set; }

        /// <summary>
        /// DataType="date" writes only the day, so any time component is lost when the value goes
        /// through XML.
        /// </summary>
        [MappedProperty(DataType="date")]
        public DateTime CommitmentDate { get; set; }

        [MappedProperty()]
        public string Description { get; set; }
        [MappedProperty()]
        public bool IsCommitted { get; set; }
        [MappedProperty()]
        public string CommitmentStatusText { get; set; }
        [MappedProperty()]
        public string Notes { get; set; }
        /// <summary>
        /// ContactUID and SellerUID are plain strings with SetFromSource=false, whereas the tag
        /// members hold whole UserTagData objects.
        /// </summary>
        [MappedProperty(SetFromSource = false)]
        public string ContactUID { get; set; }
        [MappedProperty(SetFromSource = false)]
        public string SellerUID { get; set; }
        /// <summary>
        /// LastChanged also uses DataType="date", so only the day of the last change is serialized,
        /// not the time.
        /// </summary>
        [MappedProperty(DataType="date")]
        public DateTime LastChanged { get; set; }
        [MappedProperty()]
        public string LastChangedBy { get; set; }
        [MappedProperty(DataType = "date")]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Here the tag members keep the source names, so the XML elements are named UserTag1UID to
        /// UserTag6UID even though each holds a UserTagData object.
        /// </summary>
        [MappedProperty(SourcePropertyName="UserTag1UID", SetFromSource=false)]
        public UserTagData UserTag1UID { get; set; }
        [MappedProperty(SourcePropertyName="UserTag2UID", SetFromSource=false)]
        public UserTagData UserTag2UID { get; set; }
        [MappedProperty(SourcePropertyName="UserTag3UID", SetFromSource=false)]
        public UserTagData UserTag3UID { get; set; }
        [MappedProperty(SourcePropertyName="UserTag4UID", SetFromSource=false)]
        public UserTagData UserTag4UID { get; set; }
        [MappedProperty(SourcePropertyName="UserTag5UID", SetFromSource=false)]
        public UserTagData UserTag5UID { get; set; }
        [MappedProperty(SourcePropertyName="UserTag6UID", SetFromSource=false)]
        public UserTagData UserTag6UID { get; set; }
        [MappedProperty()]
        public string UserDefined1 { get; set; }
        [MappedProperty()]
        public string UserDefined2 { get; set; }
        [MappedProperty()]
        public string UserDefined3 { get; set; }

        [XmlElement(ElementName="CommitmentDetail")]
        public List<CommitmentDetailData> CommitmentDetails { get; set; }
    }
}
