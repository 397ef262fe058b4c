/*
 * Date text plus two integer counters; CleanCyclesData and ScannerDetail each hold several of
 * these.
 */
namespace QUARORO.Sci.Xml
{
    public class CleanCycleData
    {
        public string Date { get; set; }
        public int DocCount { get; set; }
        public int CycleCount { get; set; }
    }
}
