/*
 * Tests StringLib.GetPropertyName, which finds the name of the property that a delegate's getter
 * calls. It is checked with a lambda, with an anonymous method returning a bool, and with one
 * returning an enum boxed to object.
 */
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.UtilityServices.Configuration.Tests
{
    public class StringLibTests
    {
        private enum Kind { First, Second }

        private class Item
        {
            public string WbsCode { get; set; }
            public bool IsCBSItem { get; set; }
            public Kind EmploymentType { get; set; }
        }

        [Fact]
        public void PropertyNameIsReadFromTheGetterTheDelegateCalls()
        {
            Assert.Equal("WbsCode", StringLib.GetPropertyName<Item>(i => i.WbsCode));
            // Boxed value types and anonymous methods, as the register filters write them.
            Assert.Equal("IsCBSItem", StringLib.GetPropertyName(delegate (Item i) { return i.IsCBSItem; }));
            // The cast to object boxes the enum, and the property name is still found.
            Assert.Equal("EmploymentType", StringLib.GetPropertyName(delegate (Item i) { return (object)i.EmploymentType; }));
        }
    }
}
