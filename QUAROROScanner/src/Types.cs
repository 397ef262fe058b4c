namespace QUARORO.Scanner
{
    /// <summary>
    /// The simulator's capabilities, numbered in the order LoadDeviceCapabilities adds them:
    /// DevCapCollection indexes by this number. The names are sent to the device.
    /// </summary>
    public enum DevCapType
    {
        None = -1,
        Board = 0,
        ImageType = 1,
        EndorseImagingType = 2,
        Duplex = 3,
        Micr = 4,
        EndorserType = 5,
        FeederConfig = 6,
        FrankType = 7,
        Ccd = 8,
        SignalButton = 9,
        CodeLine = 10,
        Model = 11,
        Speed = 12,
        Msr = 13,
        Firmware = 14,
        Printer = 15,
        ComPort = 16,
        SerialNumber = 17,
        NoiseCleaner = 18,
        Display = 19,
        Usb = 20,
        Imager = 21,
        K2 = 22
    }

    enum FeederConfigType { Single, Auto, Licensed }

    /// <summary>
    /// Where an item stops after a scan: Hold keeps it in the track for a decision.
    /// </summary>
    enum Endpoint { Exit, Hold }

    enum CommunicationChannel { Serial, Usb }

    /// <summary>
    /// Capability status reported by the diagnostic capability query.
    /// </summary>
    enum DevCapStatus { NotPresent = 0, NotLicensed = 2, Available = 3 }

    enum ImageCaptureType { None, Front, Back, Both }

    /// <summary>
    /// Imager light modes, sent as the mode byte of the scan configuration.
    /// </summary>
    enum ImagerMode { MICR_OnlyLight = 2, Image_OnlyLight = 3, Raw = 4 }

    enum ImageFormatType { Tiff, Jpeg, Bmp }

    enum MsrDecodeType { Standard, CreditCard }
}
