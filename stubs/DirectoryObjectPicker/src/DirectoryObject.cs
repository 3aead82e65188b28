// Stub: replacement for the outside Active Directory object picker library (a picked object).
namespace TalvoNix.ActiveDirectoryServices
{
    public class DirectoryObject
    {
        public DirectoryObject(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; }

        /// <summary>The ADsPath of the object (LDAP:// or WinNT://).</summary>
        public string Path { get; }
    }
}
