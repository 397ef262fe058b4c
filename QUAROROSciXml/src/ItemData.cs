/*
 * Holds an Irn string, an item count and a user sequence number.
 */
namespace QUARORO.Sci.Xml
{
    public class ItemData
    {
        public string Irn { get; set; }
        public int Count { get; set; }
        public int UserSequence { get; set; }
    }
}
