// Stand-in for Microsoft.Phone.Info (Windows Phone device properties).
// It is a plain stand-in: the memory figures come from the running process and this machine.
// Only the members the game calls are here.

using System;
using System.Diagnostics;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>
        /// Answers the memory keys with a boxed long in bytes: DeviceTotalMemory,
        /// ApplicationCurrentMemoryUsage and ApplicationPeakMemoryUsage. Other keys give false and null.
        /// </summary>
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            switch (propertyName)
            {
                case "DeviceTotalMemory":
                    propertyValue = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
                    return true;
                case "ApplicationCurrentMemoryUsage":
                    using (Process process = Process.GetCurrentProcess())
                    {
                        propertyValue = process.WorkingSet64;
                    }
                    return true;
                case "ApplicationPeakMemoryUsage":
                    using (Process process = Process.GetCurrentProcess())
                    {
                        propertyValue = process.PeakWorkingSet64;
                    }
                    return true;
                default:
                    propertyValue = null;
                    return false;
            }
        }
    }
}
