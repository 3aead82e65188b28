// Stand-in for System.Web.Helpers.Json (ASP.NET Web Pages), which no registry serves for net48 here:
// Encode and Decode, handed on to the framework's JavaScriptSerializer. As in the original, Decode
// gives a dynamic object whose members are the JSON fields (a missing field reads as null) and
// whose arrays can be enumerated and indexed.
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace System.Web.Helpers
{
    public static class Json
    {
        public static string Encode(object value)
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(value);
        }

        public static dynamic Decode(string value)
        {
            return DynamicJsonObject.Wrap(new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(value));
        }
    }
}
