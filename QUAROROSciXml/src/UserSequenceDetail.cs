/*
 * Enable and reset flags, start, increment and limit integers, and a nullable LimitReset that can
 * stay unset.
 */
namespace QUARORO.Sci.Xml
{
    public class UserSequenceDetail
    {
        public bool Enabled { get; set; }

        public bool Reset { get; set; }

        public int Start { get; set; }

        public int Increment { get; set; }

        public int Limit { get; set; }

        public int? LimitReset { get; set; }
    }
}
