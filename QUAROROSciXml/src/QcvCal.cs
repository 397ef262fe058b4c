/*
 * Groups QcvCalA2D and QcvCalMicr records; its property names are lower case, unlike most other
 * classes.
 */
namespace QUARORO.Sci.Xml
{
    public class QcvCal
    {
        public QcvCalA2D a2d { get; set; }

        public QcvCalMicr micr { get; set; }
    }
}
