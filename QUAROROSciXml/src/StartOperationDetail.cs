/*
 * Top-level settings record: start type, timeout text, operation id and image path, then one
 * nested object per feature (Micr, double feed, frank, both endorsements, Msr, main and auxiliary
 * images, print, K2iq, directives, display and clean cycle). Any left null is simply absent.
 */
namespace QUARORO.Sci.Xml
{
    public class StartOperationDetail
    {
        public string StartType { get; set; }

        public string StartTimeout { get; set; }

        public int OperationId { get; set; }

        public string ImageDataPath { get; set; }

        public MicrDetail Micr { get; set; }

        public DoubleFeedDetail DoubleFeedDetection { get; set; }

        public FrankDetail Frank { get; set; }

        public PhysicalEndorsementDetail PhysicalEndorsement { get; set; }

        public VirtualEndorsementDetail VirtualEndorsement { get; set; }

        public MsrDetail Msr { get; set; }

        public ImageDetail Image { get; set; }

        public ImageDetail AuxImage { get; set; }

        public PrintDetail Print { get; set; }

        public K2iqDetail K2iq { get; set; }

        public DirectivesDetail Directives { get; set; }

        public DisplayDetail Display { get; set; }

        public CleanCycleDetail CleanCycle { get; set; }
    }
}
