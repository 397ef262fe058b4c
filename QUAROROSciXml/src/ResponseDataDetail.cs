namespace QUARORO.Sci.Xml
{
    using System.Linq;

    /// <summary>
    /// Chooses optional data to add to an operation response.
    /// </summary>
    public class ResponseDataDetail
    {
        /// <summary>
        /// send LastDocMultiDetect on response from startoperation/completeoperation (default = false)
        /// </summary>
        public bool SendDocDetect { get; set; }
    }
}
