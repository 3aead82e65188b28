// Stub: replacement for the outside Active Directory object picker library (scopes it searches).
using System;

namespace TalvoNix.ActiveDirectoryServices
{
    [Flags]
    public enum Locations
    {
        None = 0,
        LocalComputer = 0x1,
        JoinedDomain = 0x2,
        EnterpriseDomain = 0x4,
        GlobalCatalog = 0x8,
        ExternalDomain = 0x10,
        Workgroup = 0x20,
    }
}
