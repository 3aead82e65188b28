// Stand-in for Microsoft.OData.Client (NuGet serves it only for net8.0 here): the EntityTypeAttribute
// marker that the ElraLia model classes carry to say they are OData entity types.
using System;

namespace Microsoft.OData.Client
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class EntityTypeAttribute : Attribute
    {
    }
}
