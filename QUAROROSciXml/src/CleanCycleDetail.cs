namespace QUARORO.Sci.Xml
{
    /// <summary>
    /// Requests a clean cycle of one type, with separate switches for running it and for resetting
    /// each stored counter.
    /// </summary>
    public class CleanCycleDetail
    {
        /// <summary>
        /// [MainRoller|FeedRoller|PaperPath|General]
        /// </summary>
        public string CycleType { get; set; }

        /// <summary>
        /// carry out clean cycle
        /// </summary>
        public bool Execute { get; set; }

        /// <summary>
        /// update last cleaned date (default = false)
        /// </summary>
        public bool UpdateDate { get; set; }

        /// <summary>
        /// update documents since last clean counter (default = false)
        /// </summary>
        public bool UpdateDocCount { get; set; }

        /// <summary>
        /// update total cleaning cycles counter (default = false)
        /// </summary>
        public bool UpdateCycleCount { get; set; }
    }
}
