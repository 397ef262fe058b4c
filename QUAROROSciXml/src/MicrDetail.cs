/*
 * Enable, beep and stop-on-error flags, a Parse switch and a font name string.
 */
namespace QUARORO.Sci.Xml
{
    public class MicrDetail
    {
        public bool Enabled { get; set; }
        public bool BeepOnError { get; set; }
        public bool StopOnError { get; set; }
        public bool Parse { get; set; }
        public string Font { get; set; }
    }
}
