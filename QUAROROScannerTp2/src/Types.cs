namespace QUARORO.Scanner
{
    /// <summary>
    /// The TP-2's capabilities, numbered in the order LoadDeviceCapabilities adds them:
    /// DevCapCollection indexes by this number. The names are sent to the device.
    /// </summary>
    public enum DevCapType
    {
        None = -1,
        Board = 0,
        Camera = 1,
        ColorCap = 2,
        Duplex = 3,
        Hardware = 4,
        Endorser = 5,
        FinalDestination = 6,
        Franker = 7,
        GrayDepth = 8,
        Indicator = 9,
        Micr = 10,
        ModelName = 11,
        Motor = 12,
        Msr = 13,
        Normalizer = 14,
        Printer = 15,
        Serial = 16,
        SerialNumber = 17,
        Service = 18,
        SheetDetect = 19,
        Usb = 20,
        Wiper = 21
    }
}
