/*
 * Status snapshot: two unsigned status codes, marked not CLS-compliant because uint is not, and
 * state strings for scan, Msr, button and fraud.
 */
namespace QUARORO.Sci.Xml
{
    using System;

    public class ScannerData
    {
        [CLSCompliant(false)]
        public uint ScanStatus { get; set; }

        [CLSCompliant(false)]
        public uint MsrStatus { get; set; }

        public string ScanState { get; set; }

        public string MsrState { get; set; }

        public string ButtonState { get; set; }

        public string FraudState { get; set; }
    }
}
