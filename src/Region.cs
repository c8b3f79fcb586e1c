namespace XAMLRegions
{
    /// <summary>
    /// A region that has been found
    /// </summary>
    internal class Region : PartialRegion
    {
        /// <summary>
        /// End line of the region
        /// </summary>
        public int EndLine { get; set; }

        /// <summary>
        /// Start of the end marker characters in the search
        /// </summary>
        public int EndOffset { get; set; }
        
        /// <summary>
        /// Length of the end marker
        /// </summary>
        public int EndLength { get; set; }
    }
}
