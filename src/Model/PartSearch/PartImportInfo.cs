namespace SingleComponentEditor.Model.PartSearch
{
    /// <summary>
    /// Option flags for importing one part; every flag defaults to false unless the caller sets it.
    /// </summary>
    public class PartImportInfo
    {
        public PartModel Part { get; set; }

        /// <summary>
        /// With downloading models and datasheets or not
        /// </summary>
        public bool IsLoadAll { get; set; }

        public bool SkipPartChoices { get; set; }

        public bool IsFillOnlyExistingBlankParameters { get; set; }
    }
}
