/*
 * Image options, used for both Image and AuxImage in StartOperationDetail: error flags, string
 * choices for endian, format, surfaces and color, compression, resolution and nested OCR settings.
 */
namespace QUARORO.Sci.Xml
{
    public class ImageDetail
    {
        public bool Enabled { get; set; }

        public bool BeepOnError { get; set; }

        public bool StopOnError { get; set; }

        public string Endian { get; set; }

        public string Format { get; set; }

        public string Surfaces { get; set; }

        public string Color { get; set; }

        public string Merchant { get; set; }

        public string Ownercode { get; set; }

        public bool Compressed { get; set; }

        public int Resolution { get; set; }

        public bool IqaEnabled { get; set; }

        /// <summary>
        /// Front and back each take a separate JpegDetail, null if unset.
        /// </summary>
        public JpegDetail JpegConstraintsFront { get; set; }

        public JpegDetail JpegConstraintsBack { get; set; }

        public OcrDetail Ocr { get; set; }
    }
}
