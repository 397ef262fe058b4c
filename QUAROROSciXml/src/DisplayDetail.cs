/*
 * Holds enable and clear flags, an id, Row and Col integers, attribute text and Base64 content; no
 * range checks are made on Row or Col.
 */
namespace QUARORO.Sci.Xml
{
    using System;

    public class DisplayDetail
    {
        public bool Enabled { get; set; }
        public string Id { get; set; }
        public bool Clear { get; set; }
        public int Row { get; set; }
        public int Col { get; set; }
        public string Attribute { get; set; }
        public string Base64Data { get; set; }
    }
}
