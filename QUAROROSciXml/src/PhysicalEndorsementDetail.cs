/*
 * Enable flag, reference edge name, integer XOffset, a type string and endorsement data text.
 */
namespace QUARORO.Sci.Xml
{
    using System;

    public class PhysicalEndorsementDetail
    {
        public bool Enabled { get; set; }
        public string ReferenceEdge { get; set; }
        public int XOffset { get; set; }
        public string Type { get; set; }
        public string Data { get; set; }
    }
}
