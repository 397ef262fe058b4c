/*
 * One zone's id, integer Confidence and OcrLine text.
 */
namespace QUARORO.Sci.Xml
{
    public class OcrZoneData
    {
        public string ZoneId { get; set; }
        public int Confidence { get; set; }
        public string OcrLine { get; set; }
    }
}
