/*
 * Enable flag, reference edge, X and Y offsets and lengths, an integer orientation, a type string
 * and Base64 content; MetaDataDetail and StartOperationDetail both hold one.
 */
namespace QUARORO.Sci.Xml
{
    using System;

    public class VirtualEndorsementDetail
    {
        public bool Enabled { get; set; }
        public string ReferenceEdge { get; set; }
        public int XOffset { get; set; }
        public int YOffset { get; set; }
        public int XLength { get; set; }
        public int YLength { get; set; }
        public int Orientation { get; set; }
        public string Type { get; set; }
        public string Base64Data { get; set; }
    }
}
