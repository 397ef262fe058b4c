/*
 * Holds only a Base64 data string, used as StartOperationDetail's Print option.
 */
namespace QUARORO.Sci.Xml
{
    public class PrintDetail
    {
        public string Base64Data { get; set; }
    }
}
