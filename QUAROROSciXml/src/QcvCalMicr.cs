/*
 * Slope and intercept pairs for signal and speed as doubles, plus a date string.
 */
namespace QUARORO.Sci.Xml
{
    public class QcvCalMicr
    {
        public double signalslope { get; set; }
        public double signalintercept { get; set; }
        public double speedslope { get; set; }
        public double speedintercept { get; set; }
        public string date { get; set; }
    }
}
