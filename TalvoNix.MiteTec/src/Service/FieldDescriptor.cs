/*
 * Describes a data field by name, caption, CLR type, required flag and maximum length. The
 * constructor sets the length to -1 until a caller sets a limit.
 */
using System;

namespace TalvoNix.MiteTec.Service
{
    public class FieldDescriptor
    {
        public FieldDescriptor()
        {
            MaxLength = -1;
        }
        public string Name { get; set; }
        public string Caption { get; set; }
        public Type Type { get; set; }
        public bool IsRequired { get; set; }
        public int MaxLength { get; set; }
    }
}
