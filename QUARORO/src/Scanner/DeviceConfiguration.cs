/*
 * Carries the scanner settings for double-feed detection, franking, physical endorsement, MICR,
 * image output and K2 capture as plain settable properties, with no validation of their own.
 */
using System;
using QUARORO.Sci.Xml;

namespace QUARORO.Scanner
{
    public class DeviceConfiguration
    {
        /// <summary>
        /// Text settings start at fixed named defaults or empty strings, and K2Data starts null.
        /// Every bool and Int32 property keeps its default of false or 0, so double feed, frank and
        /// endorsement stay disabled until set.
        /// </summary>
        public DeviceConfiguration()
        {
            EndorseEdge = "Lead";
            EndorseType = "Bold";
            EndorseText = string.Empty;
            Merchant = string.Empty;
            MicrFont = "E13b";
            OwnerCode = string.Empty;
            ImageFormat = "Tiff";
            ImageEndian = "Little";
            ImageCapture = "Both";
            Licenses = string.Empty;
            K2Capture = "None";
            K2Data = null;
        }

        public bool DoubleFeedEnabled { get; set; }

        public Int32 DoubleFeedFactory { get; set; }

        public Int32 DoubleFeedLevel { get; set; }

        public bool FrankEnabled { get; set; }

        public bool FrankUpdate { get; set; }

        /// <summary>
        /// Offset and length of the frank region; no range is checked in this class.
        /// </summary>
        public Int32 FrankRegionOffset { get; set; }

        public Int32 FrankRegionLength { get; set; }

        public bool EndorseEnabled { get; set; }

        public string EndorseEdge { get; set; }

        public string EndorseType { get; set; }

        public string EndorseText { get; set; }

        public Int32 EndorseXOffset { get; set; }

        public string Merchant { get; set; }

        public string MicrFont { get; set; }

        public string OwnerCode { get; set; }

        public string ImageFormat { get; set; }

        public string ImageEndian { get; set; }

        public string ImageCapture { get; set; }

        public string Licenses { get; set; }

        public string K2Capture { get; set; }

        public byte[] K2Data { get; set; }
    }
}
