/*
 * Event ids by range: remote operations from 100 to 190, service start 200 and stop 299.
 */
namespace QUARORO.Sci.Log
{
    public enum SciEventType
    {
        #region RESTServices
        RemoteCommand = 100,
        RemoteProcess = 150,
        RemoteClaim = 170,
        RemoteData = 180,
        RemoteRelease = 190,
        #endregion

        ServiceStart = 200,
        ServiceStop = 299,
    }
}
