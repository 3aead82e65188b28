namespace TalvoNix.LormeZa.Service
{
    /// <summary>
    /// OData result.
    /// </summary>
    /// <typeparam name="TEntity">Type of the entity.</typeparam>
    public class ODataResult<TEntity>
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public TEntity[] Value { get; set; }
    }
}
