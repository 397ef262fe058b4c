/*
 * Scanner description: an id, sixteen CapDetail entries, six CleanCycleData records laid out flat
 * rather than as a CleanCyclesData object, four integer counters, five metadata strings and a
 * VersionData array. Reference members start null and counters start at zero.
 */
namespace QUARORO.Sci.Xml
{
    public class ScannerDetail
    {
        public string Id { get; set; }
        /// <summary>
        /// Each CapDetail pairs an availability flag with detail text.
        /// </summary>
        public CapDetail CapBoardId { get; set; }
        public CapDetail CapCommChannels { get; set; }
        public CapDetail CapDisplay { get; set; }
        public CapDetail CapDoubleFeedDetection { get; set; }
        public CapDetail CapDuplexImaging { get; set; }
        public CapDetail CapEndorser { get; set; }
        public CapDetail CapEndpoint { get; set; }
        public CapDetail CapFeeder { get; set; }
        public CapDetail CapFranker { get; set; }
        public CapDetail CapIdCardImaging { get; set; }
        public CapDetail CapK2Detection { get; set; }
        public CapDetail CapMicr { get; set; }
        public CapDetail CapMsr { get; set; }
        public CapDetail CapNativeImaging { get; set; }
        public CapDetail CapPrinter { get; set; }
        public CapDetail CapSignalButton { get; set; }
        public CleanCycleData CleanPaperPath { get; set; }
        public CleanCycleData CleanGeneral { get; set; }
        public CleanCycleData CleanMsr { get; set; }
        public CleanCycleData CleanPrinter { get; set; }
        public CleanCycleData CleanMainRoller { get; set; }
        public CleanCycleData CleanFeedRoller { get; set; }
        /// <summary>
        /// These are ints, which cannot be null, so an absent count reads as zero.
        /// </summary>
        public int MetaEndorserDotCount { get; set; }
        public int MetaItemScanCount { get; set; }
        public int MetaMsrSwipeCount { get; set; }
        public int MetaIdCardScanCount { get; set; }
        public string MetaLicenses { get; set; }
        public string MetaMerchant { get; set; }
        public string MetaOwnerCode { get; set; }
        public string MetaScannerType { get; set; }
        public string MetaSerialNumber { get; set; }
        /// <summary>
        /// GetVersionByName searches this array and returns an empty string when it is null or
        /// nothing matches.
        /// </summary>
        public VersionData[] Versions { get; set; }
    }
}
