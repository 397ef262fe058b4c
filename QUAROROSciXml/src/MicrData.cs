/*
 * Raw Micr line text, its parsed fields and a reference image.
 */
namespace QUARORO.Sci.Xml
{
    public class MicrData
    {
        public string MicrLine { get; set; }
        public ParsedMicrData ParsedMicr { get; set; }
        public ImageData ReferenceImage { get; set; }
    }
}
