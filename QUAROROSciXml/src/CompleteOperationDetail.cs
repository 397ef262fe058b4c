/*
 * Bundles an operation id with endorsement, frank and metadata settings; each nested part is null
 * until assigned.
 */
namespace QUARORO.Sci.Xml
{
    public class CompleteOperationDetail
    {
        public int OperationId { get; set; }
        public PhysicalEndorsementDetail PhysicalEndorsement { get; set; }
        public FrankDetail Frank { get; set; }
        public MetaDataDetail MetaData { get; set; }
    }
}
