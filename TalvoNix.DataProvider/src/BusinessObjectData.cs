/*
 * Empty abstract base shared by the mapped data classes in this namespace.
 */
using System.Xml.Serialization;


namespace TalvoNix.DataProvider
{
    public abstract class BusinessObjectData
    {
        protected BusinessObjectData()
        {
        }
    }
}
