/*
 * A single Decode string is the whole Msr setting in StartOperationDetail.
 */
namespace QUARORO.Sci.Xml
{
    public class MsrDetail
    {
        public string Decode { get; set; }
    }
}
