using System;
using System.Diagnostics;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// A process, or the factory that finds and starts processes; each one returned must be
    /// disposed.
    /// </summary>
    public interface IVCProcess : IDisposable
    {
        int Id { get; }
        string WorkingDirectory { get; }
        string Filename { get; }
        string ProcessName { get; }
        IVCResult<IVCProcess[]> GetProcessesByName(string processName);
        IVCResult<IVCProcess> GetProcessById(int processId);
        IVCResult<string> GetMainModuleFileName();
        IVCResult<string> GetMainModuleModuleName();
        IVCResult<bool> WaitForExit(int milliseconds);
        IVCResult<bool> CloseMainWindow();
        bool Kill();
        IVCResult<IVCProcess> Start(ProcessStartInfo startInfo);
        bool WaitForInputIdle(int milliseconds);
        IVCResult<IntPtr> GetMainWindowHandle();
        IVCProcess GetCurrentProcess();
    }
}
