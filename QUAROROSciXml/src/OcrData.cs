/*
 * Ten OcrZoneData slots, OcrZone0 through OcrZone9, held as fixed properties rather than an array,
 * so code must address each zone by name; an unused zone stays null.
 */
namespace QUARORO.Sci.Xml
{
    public class OcrData
    {
        public OcrZoneData OcrZone0 { get; set; }
        public OcrZoneData OcrZone1 { get; set; }
        public OcrZoneData OcrZone2 { get; set; }
        public OcrZoneData OcrZone3 { get; set; }
        public OcrZoneData OcrZone4 { get; set; }
        public OcrZoneData OcrZone5 { get; set; }
        public OcrZoneData OcrZone6 { get; set; }
        public OcrZoneData OcrZone7 { get; set; }
        public OcrZoneData OcrZone8 { get; set; }
        public OcrZoneData OcrZone9 { get; set; }
    }
}
