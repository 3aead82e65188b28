using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using TalvoNix.DataProvider;
using Xunit;

namespace TalvoNix.DataProvider.Tests
{
    public class ResponseXmlTests
    {
        private static XDocument Write(Response response)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(Response)).Serialize(writer, response);
            return XDocument.Parse(writer.ToString());
        }

        private static Response Read(XDocument document)
        {
            return (Response)new XmlSerializer(typeof(Response)).Deserialize(new StringReader(document.ToString()));
        }

        [Fact]
        public void ProjectListAnswerIsWrittenUnderRootAndReadBack()
        {
            var uid = Guid.NewGuid();
            var response = new Response
            {
                StatusCode = 200,
                Version = "12.1",
                EntityNames = new List<string> { "ProjectList" },
                ProjectList = new JobList { Jobs = new List<JobDescriptor> { new JobDescriptor { Code = "J1", Description = "Bridge", UID = uid, SaveId = 7, Tag2 = "Plant" } } }
            };

            var xml = Write(response);

            Assert.Equal("root", xml.Root.Name.LocalName);
            Assert.Equal("ProjectList", xml.Root.Element("Entity").Value);
            var project = xml.Root.Element("ProjectList").Element("Project");
            Assert.Equal("J1", (string)project.Attribute("Code"));
            Assert.Equal("7", (string)project.Attribute("SaveId"));
            Assert.Null(xml.Root.Element("Global"));

            var back = Read(xml);
            Assert.Equal(200, back.StatusCode);
            Assert.Equal(uid, back.ProjectList.Jobs.Single().UID);
            Assert.Equal("Plant", back.ProjectList.Jobs.Single().Tag2);
        }

        [Fact]
        public void JobAnswerNestsCostItemsAndPayItemsUnderTheirParents()
        {
            var response = new Response
            {
                StatusCode = 200,
                Project = new JobResponse
                {
                    Code = "J1",
                    SaveId = 3,
                    RootCostItem = new CostItemData { UID = "root", WbsCode = "1", CostItems = new List<CostItemData> { new CostItemData { UID = "child", WbsCode = "1.1", Level = 1 } } },
                    PayItems = new List<PayItemData> { new PayItemData { PayItems = new List<PayItemData> { new PayItemData() } } }
                }
            };

            var xml = Write(response);

            var project = xml.Root.Element("Project");
            Assert.Equal("J1", (string)project.Attribute("Code"));
            Assert.Equal("child", project.Element("CostItem").Element("CostItem").Element("UID").Value);
            Assert.Single(project.Element("PayItem").Elements("PayItem"));

            var back = Read(xml);
            Assert.Equal(1, back.Project.RootCostItem.CostItems.Single().Level);
            Assert.Equal("1.1", back.Project.RootCostItem.CostItems.Single().WbsCode);
        }
    }
}
