/*
 * Scanner serial number plus arrays of LicenseDetail and DiagnosticDetail entries, null unless
 * assigned.
 */
namespace QUARORO.Sci.Xml
{
    public class MaintenanceDetail
    {
        public string ScannerSerialNumber { get; set; }

        public LicenseDetail[] Licenses { get; set; }

        public DiagnosticDetail[] Diagnostics { get; set; }
    }
}
