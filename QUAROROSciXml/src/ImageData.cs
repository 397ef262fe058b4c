/*
 * Image record used four times in ResponseData: size, width, height, JPEG quality and constraint
 * text, BilevelIqa text, Base64 content and a file name.
 */
namespace QUARORO.Sci.Xml
{
    public class ImageData
    {
        public int Size { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int JpegQuality { get; set; }
        public string JpegConstraint { get; set; }
        public string BilevelIqa { get; set; }
        public string Base64Data { get; set; }
        public string Filename { get; set; }
    }
}
