/*
 * Response record built by SolveVik.NewResponseData and edited by AddUserData: start type,
 * timestamp, operation id, sequence and notifications, then nested scanner, Micr, item, four
 * image, Ocr, Msr and K2iq parts, and exception, diagnostic and user arrays.
 */
namespace QUARORO.Sci.Xml
{
    using System;

    public class ResponseData
    {
        public string StartType { get; set; }

        public string TimeStamp { get; set; }

        public int OperationId { get; set; }

        public int Sequence { get; set; }

        public string Notifications { get; set; }

        public ScannerData Scanner { get; set; }

        public MicrData Micr { get; set; }

        public ItemData Item { get; set; }

        public ImageData ImageFront { get; set; }

        public ImageData ImageBack { get; set; }

        public ImageData AuxImageFront { get; set; }

        public ImageData AuxImageBack { get; set; }

        public OcrData Ocr { get; set; }

        public MsrData Msr { get; set; }

        public ExceptionData[] Exception { get; set; }

        public DiagnosticData[] Diagnostics { get; set; }

        public K2iqData K2iq { get; set; }

        /// <summary>
        /// AddUserData rebuilds this array with the newest entry first.
        /// </summary>
        public UserData[] User { get; set; }
    }
}
