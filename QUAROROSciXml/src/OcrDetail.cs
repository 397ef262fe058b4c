/*
 * Ocr options: enable and stop-on-error flags, an integer MinConf, and ten ZoneDetail slots, Zone0
 * through Zone9, held as fixed properties that line up with OcrData's OcrZone0 to OcrZone9 in the
 * response.
 */
namespace QUARORO.Sci.Xml
{
    public class OcrDetail
    {
        public bool Enabled { get; set; }
        public bool StopOnError { get; set; }
        public int MinConf { get; set; }
        public ZoneDetail Zone0 { get; set; }
        public ZoneDetail Zone1 { get; set; }
        public ZoneDetail Zone2 { get; set; }
        public ZoneDetail Zone3 { get; set; }
        public ZoneDetail Zone4 { get; set; }
        public ZoneDetail Zone5 { get; set; }
        public ZoneDetail Zone6 { get; set; }
        public ZoneDetail Zone7 { get; set; }
        public ZoneDetail Zone8 { get; set; }
        public ZoneDetail Zone9 { get; set; }
    }
}
