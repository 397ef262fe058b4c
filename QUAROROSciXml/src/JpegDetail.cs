/*
 * Enable flag with a Quality value bracketed by QualityMin and QualityMax, plus size bounds;
 * nothing here enforces Min not exceeding Max.
 */
namespace QUARORO.Sci.Xml
{
    public class JpegDetail
    {
        public bool Enabled { get; set; }
        public int QualityMin { get; set; }
        public int Quality { get; set; }
        public int QualityMax { get; set; }
        public int SizeMin { get; set; }
        public int SizeMax { get; set; }
    }
}
