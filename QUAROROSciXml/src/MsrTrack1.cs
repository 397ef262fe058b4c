/*
 * Raw Data string plus separate fields: account number, discretionary and additional data, expiry,
 * service code, and the name both whole and split into first name, middle initial and surname.
 */
namespace QUARORO.Sci.Xml
{
    public class MsrTrack1
    {
        public string Data { get; set; }
        public string PrimaryAccountNumber { get; set; }
        public string DiscretionaryData { get; set; }
        public string AdditionalData { get; set; }
        public string ExpirationDate { get; set; }
        public string ServiceCode { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string MiddleInitial { get; set; }
        public string Surname { get; set; }
    }
}
