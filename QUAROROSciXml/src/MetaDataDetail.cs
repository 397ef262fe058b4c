/*
 * Referenced by CompleteOperationDetail: a virtual endorsement plus amount, Irn, merchant,
 * Micrline and owner code, all kept as strings.
 */
namespace QUARORO.Sci.Xml
{
    public class MetaDataDetail
    {
        public VirtualEndorsementDetail VirtualEndorsement { get; set; }
        public string Amount { get; set; }
        public string Irn { get; set; }
        public string Merchant { get; set; }
        public string Micrline { get; set; }
        public string Ownercode { get; set; }
    }
}
