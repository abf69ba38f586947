using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Starts, finds, waits for and ends processes.
    /// </summary>
    public interface IVCProcCtrl
    {
        IVCResult<bool> IsActiveProcess(string processName, string executableFilePath, string executableName);
        bool IsActiveProcess(IVCProcInfo processInformation);
        bool WaitForClose(int processId, int maxWaitTime);
        bool CloseProcessMainWindow(int processId);
        bool TerminateProcess(IVCProcInfo processInformation);
        bool TerminateProcess(int processId);
        bool StartProcess(string executableFilePath, string processArguments);
        IVCResult<int> StartProcessAndGetProcessId(string executableFilePath, string processArguments);
        IVCResult<IVCProcInfo> StartUIProcess(string executableFilePath, string processArguments, int waitForInputIdleTime);
    }
}
