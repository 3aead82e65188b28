/*
 * Declares a public class that has no members.
 */
namespace ElraLia.Core
{
    public class DatabaseServices
    {
    }
}
