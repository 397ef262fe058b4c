/*
 * Holds one Base64 result string tagged with its IndexFrom and IndexTo bounds.
 */
namespace QUARORO.Sci.Xml
{
    public class K2iqFraudDataResults
    {
        public int IndexFrom { get; set; }
        public int IndexTo { get; set; }
        public string Base64Results { get; set; }
    }
}
