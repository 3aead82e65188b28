/*
 * Declares an empty class that has only a parameterless constructor.
 */
namespace ElraLia.Core
{
    public class HTTPSUtils
    {
        public HTTPSUtils()
        {
        }
    }
}
