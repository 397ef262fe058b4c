/*
 * Enable and update flags plus an integer region offset and length, neither checked.
 */
namespace QUARORO.Sci.Xml
{
    public class FrankDetail
    {
        public bool Enabled { get; set; }
        public bool Update { get; set; }
        public int RegionOffset { get; set; }
        public int RegionLength { get; set; }
    }
}
