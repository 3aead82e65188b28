// Stub: replacement for the outside Active Directory object picker library (object types it offers).
using System;

namespace TalvoNix.ActiveDirectoryServices
{
    [Flags]
    public enum ObjectTypes
    {
        None = 0,
        Users = 0x1,
        Groups = 0x2,
        BuiltInGroups = 0x4,
        WellKnownPrincipals = 0x8,
    }
}
