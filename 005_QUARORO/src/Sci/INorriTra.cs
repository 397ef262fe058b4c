namespace QUARORO.Sci
{
    /// <summary>
    /// This interface defines all of the methods exposed by the QUARORO Peripheral Service.
    /// </summary>
    public interface INorriTra : IDralaBex
    {
        /// <summary>
        /// Integer overloads of the base calls, taking the numeric values of StartType and
        /// CompleteType.
        /// </summary>
        string ClaimScanner(string userId);
        string StartOperation(string userId, int startType, string operationXml);
        string CompleteOperation(string userId, int completeType, string details);

        // Scanner service controls:
        bool Startup(string id);
        void Suspend(string id);
        void Resume(string id);
        bool Shutdown(string id);
    }
}
