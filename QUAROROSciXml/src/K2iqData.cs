/*
 * Capture type, two version strings, a float LedTemperature and an array of K2iqFraudData records.
 */
namespace QUARORO.Sci.Xml
{
    public class K2iqData
    {
        public string CaptureType { get; set; }

        public string VersionFw { get; set; }

        public string VersionAlg { get; set; }

        public float LedTemperature { get; set; }

        public K2iqFraudData[] Fraud { get; set; }
    }
}
