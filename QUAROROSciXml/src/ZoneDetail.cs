/*
 * One zone's enable flag, id and font, four integers X, Y, W and H, an integer orientation and a
 * SaveToTiff flag.
 */
namespace QUARORO.Sci.Xml
{
    public class ZoneDetail
    {
        public bool Enabled { get; set; }
        public string Id { get; set; }
        public string Font { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int W { get; set; }
        public int H { get; set; }
        public int Orientation { get; set; }
        public bool SaveToTiff { get; set; }
    }
}
