namespace QUARORO.Sci
{
    /// <summary>
    /// Client-facing calls, each keyed by the user id that claimed the scanner; replies are XML or
    /// status text.
    /// </summary>
    public interface IDralaBex
    {
        string ClaimScanner(string userId, ScannerType scannerType);
        string StartOperation(string userId, StartType startType, string operationXml);
        string CompleteOperation(string userId, CompleteType completeType, string details);
        string ReleaseScanner(string userId);
        string GetOperationXml(string userId);
        /// <summary>
        /// With wait set, the call may block while a reply is awaited.
        /// </summary>
        string GetResponseXml(string userId, bool wait);
        string GetScannerXml(string userId);
        string GetState(string userId);
        string GetSciVersion();
        string SetBaselineOperationXml(string userId, string baselineOperationXml);
    }
}
