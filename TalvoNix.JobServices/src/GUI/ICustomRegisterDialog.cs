/*
 * Lets a register dialog ask whether a named column of a factory is custom.
 */
namespace TalvoNix.JobServices.GUI
{
    public interface ICustomRegisterDialog
    {
        bool IsCustomColumn( BusinessObjectFactory factory, string columnName );
    }
}
