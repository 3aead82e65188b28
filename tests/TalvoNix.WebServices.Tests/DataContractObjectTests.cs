using System;
using System.IO;
using System.Runtime.Serialization;
using Xunit;

namespace TalvoNix.WebServices.Tests
{
    public class DataContractObjectTests
    {
        [Fact]
        public void EveryDerivedContractTravelsAsADataContractObject()
        {
            var id = Guid.NewGuid();
            DataContractObject[] objects = { new TrackingItemData { ID = id }, new AccountUtilizationData(), new ResourceEmploymentData(), new TrackingItemDetailData() };
            var serializer = new DataContractSerializer(typeof(DataContractObject[]));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, objects);
            stream.Position = 0;

            var read = (DataContractObject[])serializer.ReadObject(stream);

            Assert.Equal(id, Assert.IsType<TrackingItemData>(read[0]).ID);
            Assert.IsType<AccountUtilizationData>(read[1]);
            Assert.IsType<ResourceEmploymentData>(read[2]);
            Assert.IsType<TrackingItemDetailData>(read[3]);
        }
    }
}
