namespace QUARORO.Sci
{
    public enum CommandType
    {
         StartOperation= 1,
         CompleteOperation = 2,
         BaselineOperation = 3
    }

    public enum CleanCycleType
    {
        PaperPath = 1,
        General = 2,
        Msr = 3,
        Printer = 4,
        MainRoller = 5,
        FeedRoller = 6
    }

    /// <summary>
    /// These values travel as numbers over HTTP and remoting, so the receiving side depends on them
    /// and they must keep their numbers.
    /// </summary>
    public enum CompleteType
    {
        DecisionAccept = 1,
        DecisionReject = 2,
        OperationStop = 3,
        OperationAbort = 4,
        ErrorAck = 5,
        PrintWait = 6
    }
 
    public enum ScannerType
    {
        /// <summary>
        /// AnyScanner is handled only by CDralaBex and is never sent to a backend.
        /// </summary>
        AnyScanner = 0,
        SolteTec = 1,
        CalnoDor = 2,
        QuaroroQcvRs232Scanner = 3,
        QuaroroNetworkScanner = 4
    }

    /// <summary>
    /// Sent as numbers in the same way, so keep the values stable.
    /// </summary>
    public enum StartType
    {
        Maintenance = 0,
        ScanSingleItem =1,
        ScanDecisionItem = 2,
        ScanBatchItems = 3,
        ScanIdCard = 4,
        SwipeMsrCard = 5,
        Print = 6,
        PressSignalButton = 7,
        Display = 8,
        CleanCycle = 9
    }

    /// <summary>
    /// The members are not alternatives: each one holds one component of the reported version
    /// string.
    /// </summary>
    public enum SciVersion
    {
        Major = 1,
        Minor = 0,
        Maintenance = 3,
        Build = 0
    }

    /// <summary>
    /// Remote contract. ClaimScanner takes no scanner type here because the object URI already
    /// picks the scanner.
    /// </summary>
    public interface INorriTra : IDralaBex
    {
        string ClaimScanner(string userId);
        string StartOperation(string userId, int startType, string operationXml);
        string CompleteOperation(string userId, int completeType, string details);
        bool Startup(string id);
        void Suspend(string id);
        void Resume(string id);
        bool Shutdown(string id);
    }

    public interface IDralaBex
    {
        string ClaimScanner(string userId, ScannerType scannerType);
        string StartOperation(string userId, StartType startType, string operationXml);
        string CompleteOperation(string userId, CompleteType completeType, string details);
        string ReleaseScanner(string userId);
        string GetOperationXml(string userId);
        string GetResponseXml(string userId, bool wait);
        string GetScannerXml(string userId);
        string GetState(string userId);
        string GetSciVersion();
        string SetBaselineOperationXml(string userId, string baselineOperationXml);
    }
}
