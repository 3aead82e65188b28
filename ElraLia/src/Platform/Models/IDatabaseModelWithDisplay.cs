namespace ElraLia.Platform.Models
{
    /// <summary>
    /// This is the basic object format when building a list of available items
    /// for a selection.  Typically this will be a database record.
    /// </summary>
    public interface IDatabaseModelWithDisplay : IDatabaseModel
    {
        /// <summary>
        /// This is the primary display property for a selection
        /// </summary>
        string Display { get; set; }
    }
}
