namespace TalvoNix.DataProvider
{
    using System.Collections.Generic;

    /// <summary>
    /// IBaseResponse
    /// </summary>
    public interface IBaseResponse
    {
        #region Properties

        /// <summary>Gets or sets the job response.</summary>
        List<object> JobResponses
        {
            // Entries are typed as object, so consumers must cast each job result themselves.
            get;
            set;
        }

        #endregion
    }
}
