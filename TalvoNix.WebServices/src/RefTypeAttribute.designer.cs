namespace TalvoNix.WebServices
{
    using System;

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class RefTypeAttribute : Attribute
    {
        public Type RefType { get; set; }

        public RefTypeAttribute(Type refType)
        {
            RefType = refType;
        }
    }
}
