/*
 * Holds Base64 calibration and reference data, a BoardId, a peak signal, an unsigned ItemResults
 * value with its decoded text, enum and raw K2iqFraudDataResults arrays, K2RawData entries and a
 * Base64 raw result record.
 */
namespace QUARORO.Sci.Xml
{
    using System;

    public class K2iqFraudData
    {
        public string Base64CalibrationData { get; set; }

        public int BoardId { get; set; }

        public int PeakSignal { get; set; }

        [CLSCompliant(false)]
        public uint ItemResults { get; set; }

        public string ItemResultsDecode { get; set; }

        public string ResultType { get; set; }

        public string Base64ReferenceData { get; set; }

        public K2iqFraudDataResults[] ResultsEnum { get; set; }

        public K2iqFraudDataResults[] ResultsRaw { get; set; }

        public K2RawData[] RawData { get; set; }

        public string Base64RawResultRecord { get; set; }
    }
}
