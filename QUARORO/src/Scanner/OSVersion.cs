using System;

namespace QUARORO.Scanner
{
    /// <summary>
    /// The operating system the devices report in their version list.
    /// </summary>
    public class OSVersion
    {
        public string GetOSInfo()
        {
            return Environment.OSVersion.VersionString;
        }
    }
}
