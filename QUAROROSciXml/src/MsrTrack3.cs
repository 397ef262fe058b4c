/*
 * Raw Data plus account number and additional data, all strings.
 */
namespace QUARORO.Sci.Xml
{
    public class MsrTrack3
    {
        public string Data { get; set; }
        public string PrimaryAccountNumber { get; set; }
        public string AdditionalData { get; set; }
    }
}
