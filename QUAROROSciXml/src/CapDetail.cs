/*
 * Holds an availability flag and detail text; ScannerDetail keeps one per Cap property.
 */
namespace QUARORO.Sci.Xml
{
    public class CapDetail
    {
        public bool Available { get; set; }
        public string Detail { get; set; }
    }
}
