/*
 * Defines the XML document root, named root, which carries version and status values, messages,
 * entity names and the global, project and project list payloads, along with an interface
 * declaring a JobResponses list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
    [XmlRoot(ElementName = "root")]
    public class Response
    {
        public string AppVersion { get; set; }

        public string Version { get; set; }

        public bool IsCloudDeployment { get; set; }

        public int StatusCode { get; set; }

        /// <summary>
        /// Each message is written as its own repeated Message element with no wrapper, and
        /// EntityNames works the same way with Entity.
        /// </summary>
        [XmlElement(ElementName="Message")]
        public List<string> Messages { get; set; }

        [XmlElement(ElementName="Entity")]
        public List<string> EntityNames { get; set; }

        public GlobalResponse Global { get; set; }
        public JobResponse Project { get; set; }
        public JobList ProjectList { get; set; }
    }

    public interface IBaseResponse
    {
        List<object> JobResponses { get; set; }
    }
}
