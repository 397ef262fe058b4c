/*
 * Holds id, trace and action text, an unsigned address and several Base64 strings; uint is not
 * CLS-compliant, hence the attribute on Address.
 */
namespace QUARORO.Sci.Xml
{
    using System;

    public class DiagnosticDetail
    {
        public string Id { get; set; }

        public string Trace { get; set; }

        public string Action { get; set; }

        [CLSCompliant(false)]
        public uint Address { get; set; }

        public string[] Base64Data { get; set; }
    }
}
