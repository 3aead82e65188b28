/*
 * A minimal account reference mapped as table "AccountDescriptor": UID, marked non-nullable, plus
 * Code without that mark.
 */
using System;

namespace TalvoNix.DataProvider
{
    [MappedTable("AccountDescriptor", IsPublic = true, Entities=EntityFlags.CurrentEstimate)]
    public class AccountDescriptor : BusinessObjectData
    {
        [MappedProperty(IsNullable = false)]
        public String UID { get; set; }
        [MappedProperty]
        public String Code { get; set; }
    }
}
