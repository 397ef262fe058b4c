/*
 * Fields parsed from a Micr line, such as Amount, TranCode, AccountNumber and CheckNumber, all
 * kept as strings, which leaves any leading zeros intact.
 */
namespace QUARORO.Sci.Xml
{
    public class ParsedMicrData
    {
        public string Amount { get; set; }
        public string TranCode { get; set; }
        public string AccountNumber { get; set; }
        public string TransitNumber { get; set; }
        public string BankNumber { get; set; }
        public string EPC { get; set; }
        public string SerialNumber { get; set; }
        public string CheckNumber { get; set; }
        public string OnUs { get; set; }
    }
}
