/*
 * Represents one change record: its identity, status and type, approval date and approver, net
 * budget, contract and man-hour changes, three user tags, three user-defined strings, notes and
 * its detail lines. Details nest as repeated <BudgetChangeDetail> elements, each with its own
 * category cost list, so one change serializes as a three-level tree. The approval date and the
 * three net values are left out of the XML unless their Specified flags are true. ChangeID and
 * IsApproved have no flag and are always written.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{   
    [MappedTable("Change", Entities=EntityFlags.Changes, IsPublic=true)]
    public class ChangeData : BusinessObjectData
    {
        [MappedProperty(IsNullable=false)]
        public string UID { get; set; }

        [MappedProperty()]
        public int ChangeID { get; set; }

        [MappedProperty()]
        public string Description { get; set; }

        [MappedProperty()]
        public string ChangeStatus { get; set; }

        [MappedProperty()]
        public string ChangeType { get; set; }

        /// <summary>
        /// DataType="date" writes only the date part as xs:date, so a time of day such as 14:30 is
        /// dropped; while ApprovedDateSpecified is false the element is left out, so the default
        /// 0001-01-01 is not written.
        /// </summary>
        [MappedProperty(DataType="date")]
        public DateTime ApprovedDate { get; set; }

        [MappedProperty()]
        public string ApprovedBy { get; set; }

        [MappedProperty()]
        public double NetBudgetChange { get; set; }

        [MappedProperty()]
        public double NetContractChange { get; set; }

        [MappedProperty()]
        public double NetManHourChange { get; set; }

        [MappedProperty()]
        public bool IsApproved { get; set; }

        /// <summary>
        /// The three tags follow the same pattern as the account tags: XML names Tag1 to Tag3,
        /// source names UserTagNUID, and SetFromSource switched off.
        /// </summary>
        [MappedProperty(SourcePropertyName="UserTag1UID", SetFromSource=false)]
        public UserTagData Tag1 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag2UID", SetFromSource=false)]
        public UserTagData Tag2 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag3UID", SetFromSource=false)]
        public UserTagData Tag3 { get; set; }

        [MappedProperty()]
        public string UserDefined1 { get; set; }

        [MappedProperty()]
        public string UserDefined2 { get; set; }

        [MappedProperty()]
        public string UserDefined3 { get; set; }

        /// <summary>
        /// Written in XML as &lt;Notes&gt;; Note is recorded only as the source name.
        /// </summary>
        [MappedProperty(SourcePropertyName="Note")]
        public string Notes { get; set; }

        [XmlElement(ElementName="BudgetChangeDetail")]
        public List<BudgetChangeDetailData> BudgetChangeDetails { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool ApprovedDateSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool NetBudgetChangeSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool NetContractChangeSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool NetManHourChangeSpecified { get; set; }
    }
}
