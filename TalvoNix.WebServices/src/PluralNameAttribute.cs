using System;
namespace TalvoNix.WebServices
{
    /// <summary>
    /// Applies only to classes, at most once each; subclasses don't inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class PluralNameAttribute : Attribute
    {
        public string Name { get; set; }

        public PluralNameAttribute(string name)
        {
            // Stored as given, with no check for null or empty.
            Name = name;
        }
    }
}
