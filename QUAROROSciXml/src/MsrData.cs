/*
 * Swipe time text plus three separate track records, each null when not set.
 */
namespace QUARORO.Sci.Xml
{
    public class MsrData
    {
        public string SwipeTime { get; set; }

        public MsrTrack1 Track1 { get; set; }

        public MsrTrack2 Track2 { get; set; }

        public MsrTrack3 Track3 { get; set; }
    }
}
