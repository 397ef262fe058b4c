namespace QUARORO.Sci
{
	/// <summary>
	/// AnyScanner accepts whichever scanner is available.
	/// </summary>
	public enum ScannerType
	{
		AnyScanner = 0
		, SolteTec = 1
		, CalnoDor = 2
		, QuaroroQcvRs232Scanner = 3
		, QuaroroNetworkScanner = 4
	}

    /// <summary>
    /// Components of the interface version reported by GetSciVersion.
    /// </summary>
    public enum SciVersion
	{
		Major = 1
		, Minor = 0
		, Maintenance = 3
		, Build = 0
	} 

}
