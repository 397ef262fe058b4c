/*
 * Three flags plus an integer Sensitivity, stored without any check on its range.
 */
namespace QUARORO.Sci.Xml
{
    public class DoubleFeedDetail
    {
        public bool Enabled { get; set; }
        public bool StopOnError { get; set; }
        public bool Update { get; set; }
        public int Sensitivity { get; set; }
    }
}
