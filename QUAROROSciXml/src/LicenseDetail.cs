/*
 * Pairs a license id with its code string; MaintenanceDetail keeps an array of these.
 */
namespace QUARORO.Sci.Xml
{
    public class LicenseDetail
    {
        public string Id { get; set; }
        public string Code { get; set; }
    }
}
