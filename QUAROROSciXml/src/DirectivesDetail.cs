/*
 * Groups two optional sub-settings, response-data and user-sequence options, each null unless set.
 */
namespace QUARORO.Sci.Xml
{
    public class DirectivesDetail
    {
        public ResponseDataDetail ResponseData { get; set; }

        public UserSequenceDetail UserSequence { get; set; }
    }
}
