namespace QUARORO.Scanner
{
    /// <summary>
    /// This structure holds OCR-A and OCR-B read results that are returned by the scanner
    /// The enable flag indicates the zone looked for the font; the id holds the id (MICR | OCR-A | OCR-B)
    /// OptionsResults is a collection of flags that tell if things were found
    /// </summary>
	public struct OcrZoneResults
	{
		/// <summary>
		/// Confidence carries one byte per read character, up to ResultsLength.
		/// </summary>
		public bool Enabled;
		public int OmniFont;
		public string Id;
		public string Data;
		/// <summary>
		/// Bit flags, so test individual bits rather than equality.
		/// </summary>
		public uint OptionsResults;
		public uint ResultsLength;
		public byte[] Confidence;
	}

}
