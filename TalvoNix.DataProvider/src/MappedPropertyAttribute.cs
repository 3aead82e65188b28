/*
 * Attribute for data-class properties. Because it derives from XmlElementAttribute, it sets XML
 * element names, data types and nullability, and it adds a source name, a caption name, a
 * SetFromSource switch and entity flags.
 */
using System;
using System.Xml.Serialization;


namespace TalvoNix.DataProvider
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
    public class MappedPropertyAttribute : XmlElementAttribute
    {
        public MappedPropertyAttribute() : base()
        {
            // SetFromSource starts true, so a property opts out only by setting it to false
            // explicitly.
            SetFromSource = true;
            Entities = EntityFlags.None;
        }

        public string SourcePropertyName { get; set; }

        public string CaptionPropertyName { get; set; }

        public bool SetFromSource { get; set; }

        public EntityFlags Entities { get; set; }
    }
}
