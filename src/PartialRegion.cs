namespace XAMLRegions
{
    /// <summary>
    /// Region that hasn't been found fully...
    /// </summary>
    internal class PartialRegion
    {
        /// <summary>
        /// Start line number of the region
        /// </summary>
        public int StartLine { get; set; }

        /// <summary>
        /// Start of the characters in the search
        /// </summary>
        public int StartOffset { get; set; }

        /// <summary>
        /// Length of the start marker match. A value of 0 makes the taggers skip the region.
        /// </summary>
        public int StartLength { get; set; }

        /// <summary>
        /// Level of the region
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// Name of the region
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// The parent region (self-referential linked list)
        /// </summary>
        public PartialRegion PartialParent { get; set; }
    }
}
