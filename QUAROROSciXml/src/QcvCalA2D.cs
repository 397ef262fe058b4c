/*
 * Four integer settings, scalefactor, delay1, delay2 and rate, plus a date string.
 */
namespace QUARORO.Sci.Xml
{
    public class QcvCalA2D
    {
        public int scalefactor { get; set; }
        public int delay1 { get; set; }
        public int delay2 { get; set; }
        public int rate { get; set; }
        public string date { get; set; }
    }
}
