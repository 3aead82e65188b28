/*
 * Records on a class the Type found by resolving a given assembly-qualified name whenever the
 * attribute is read.
 */
using System;

namespace TalvoNix.WebServices
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ApiTypeAttribute : Attribute
    {
        public Type ApiType { get; set; }

        public ApiTypeAttribute(string apiTypeName)
        {
            // Type.GetType returns null rather than throwing when the name cannot be resolved, so
            // ApiType may be null.
            ApiType = Type.GetType(apiTypeName);
        }
    }
}
