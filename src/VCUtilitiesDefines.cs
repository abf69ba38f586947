/*
 * Holds constant strings for a WMI query on a Win32_Process object: a selector whose {0}
 * placeholder takes a process handle, and the names of three properties to read from the result.
 */
namespace Siemens.VirtualCommisioning.Utilities
{
    static class VCUtilitiesDefines
    {
        public const string WMIProcessSelector = "Win32_Process.Handle={0}";
        public const string WMIProcessPropertyName = "Name";
        public const string WMIProcessPropertyExecutablePath = "ExecutablePath";
        public const string WMIProcessPropertyThreadCount = "ThreadCount";
    }
}
