namespace TalvoNix.CommonStrings
{
    /// <summary>
    /// Names shared between the business object layers.
    /// </summary>
    public static class Constants
    {
        /// <summary>Column name of a cost item's WBS code.</summary>
        public const string WbsCode = "WbsCode";
    }
}
