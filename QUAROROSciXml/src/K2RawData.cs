/*
 * Wraps an array of Base64 fibre-data strings; the array is null until set.
 */
namespace QUARORO.Sci.Xml
{
    public class K2RawData
    {
        public string[] Base64FibreData { get; set; }
    }
}
