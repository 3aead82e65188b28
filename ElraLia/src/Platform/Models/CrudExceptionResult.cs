/*
 * Lists kinds of CRUD failure, such as a missing entity or a changed account id.
 */
namespace ElraLia.Platform.Models
{
    public enum CrudExceptionResult
    {
        EntityNotFound,
        CreationPropertiesChanged,
        AccountIdChanged,
        DuplicateEntityExists,
        EntityIdChanged
    }
}
