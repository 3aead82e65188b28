using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TalvoNix.ServiceProviders.Api
{
    /// <summary>
    /// Written for this build from its caller (015 ApplicationInitializer: "Create a Context Manager
    /// based on an xml file so we can support quick launching using the arguments"): the launch
    /// context of the process, read from the first command-line argument that names an existing
    /// .xml file.
    /// </summary>
    public class ApiXmlServiceContextManager
    {
        public ApiXmlServiceContextManager() : this(Environment.GetCommandLineArgs().Skip(1).ToArray())
        {
        }

        public ApiXmlServiceContextManager(string[] arguments)
        {
            Arguments = arguments ?? new string[0];
            XmlFileName = Arguments.FirstOrDefault(a => a.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) && File.Exists(a));
            if (XmlFileName != null)
                Document = XDocument.Load(XmlFileName);
        }

        /// <summary>The arguments the process was launched with.</summary>
        public string[] Arguments { get; private set; }

        /// <summary>The launch xml file named in the arguments; null when none.</summary>
        public string XmlFileName { get; private set; }

        /// <summary>The contents of XmlFileName; null when no file was named.</summary>
        public XDocument Document { get; private set; }
    }
}
