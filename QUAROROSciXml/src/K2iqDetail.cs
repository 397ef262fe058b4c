/*
 * K2iq request options: enable, beep and stop-on-error flags, a result-record switch, lead and
 * trail ignore counts for item results, a type string and Base64 data.
 */
namespace QUARORO.Sci.Xml
{
    using System;

    public class K2iqDetail
    {
        public bool Enabled { get; set; }
        public bool BeepOnError { get; set; }
        public bool StopOnError { get; set; }
        public bool IncludeResultRecord { get; set; }
        public int ItemResultsIgnoreLead { get; set; }
        public int ItemResultsIgnoreTrail { get; set; }
        public string Type { get; set; }
        public string Base64Data { get; set; }
    }
}
