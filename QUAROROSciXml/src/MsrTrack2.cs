/*
 * Raw Data string plus account number, additional and discretionary data, expiry and service code;
 * unlike MsrTrack1, it has no name fields.
 */
namespace QUARORO.Sci.Xml
{
    public class MsrTrack2
    {
        public string Data { get; set; }
        public string PrimaryAccountNumber { get; set; }
        public string AdditionalData { get; set; }
        public string DiscretionaryData { get; set; }
        public string ExpirationDate { get; set; }
        public string ServiceCode { get; set; }
    }
}
