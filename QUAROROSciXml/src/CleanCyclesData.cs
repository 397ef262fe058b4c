/*
 * Groups six CleanCycleData records under separate properties, one per named area; any left unset
 * stays null, since nothing here initializes them.
 */
namespace QUARORO.Sci.Xml
{
    public class CleanCyclesData
    {
        public CleanCycleData PaperPath { get; set; }
        public CleanCycleData General { get; set; }
        public CleanCycleData Msr { get; set; }
        public CleanCycleData Printer { get; set; }
        public CleanCycleData MainRoller { get; set; }
        public CleanCycleData FeedRoller { get; set; }
    }
}
