/*
 * Carries an id paired with one Base64 payload, kept as text and not decoded.
 */
namespace QUARORO.Sci.Xml
{
    public class DiagnosticData
    {
        public string Id { get; set; }

        public string Base64Data { get; set; }
    }
}
