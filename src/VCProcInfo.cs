/*
 * Holds a snapshot of a process, namely its id, main module name, executable path and main window
 * title, and builds one from a live process id. ReadProcessInformation checks the id, optionally
 * waits for the process to load modules, opens the process, reads the path and module name through
 * WMI and the title through System.Diagnostics.Process. It returns a succeeded result only when
 * every step works. ToActiveProcess converts the snapshot into an IVCActiveProcess.
 */
using System;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using System.Diagnostics;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{

    public class VCProcInfo : IVCProcInfo
    {
        public int PID { get; private set; }

        public string ModuleName { get; private set; }

        public string FileName { get; private set; }

        public string MainWindowTitle { get; private set; }


        public VCProcInfo()
        {
            // An empty instance has PID 0, the same value ReadProcessInformation rejects as
            // invalid.
            PID = 0;
        }

        public VCProcInfo(int pid, string moduleName, string fileName)
        {
            PID = pid;
            ModuleName = moduleName;
            FileName = fileName;
        }

        public VCProcInfo(int pid, string moduleName, string fileName, string mainWindowTitle)
            : this(pid, moduleName, fileName)
        {
            MainWindowTitle = mainWindowTitle;
        }

        public static VCResult<VCProcInfo> ReadProcessInformation(int activeProcessPid, int maxTimeToWait)
        {
            VCResult<VCProcInfo> result = new VCResult<VCProcInfo>();

            if (activeProcessPid == 0)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid process id!");
                return result;
            }

            // A wait time of zero or less skips waiting for loaded modules; with a positive limit,
            // failing to see modules in time ends the read.
            if ((maxTimeToWait > 0) && (!new VCProcessWaitHelper().WaitForProcessModules(activeProcessPid, maxTimeToWait)))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Process has no loaded modules in the maximum wait time {0} (maybe not done loading) pid \"{1}\"", maxTimeToWait, activeProcessPid);
                return result;
            }

            Process curProc;
            try
            {
                curProc = Process.GetProcessById(activeProcessPid);
            }
            catch (ArgumentException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}!", e.ToString());
                return result;
            }
            catch (InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException: {0}!", e.ToString());
                return result;
            }


            IVCResult<string> mainModuleFileName;
            IVCResult<string> mainModuleName;

            // The WMI helper is disposed as soon as both properties are read, before the results
            // are checked.
            using (var helper = new VCProcessWMIHelper(activeProcessPid))
            {
                mainModuleFileName = helper.GetMainModuleFileName();
                mainModuleName = helper.GetMainModuleModuleName();
            }

            // Both WMI reads must succeed; the already opened Process is disposed on this and
            // every later exit.
            if (!mainModuleFileName.Succeeded || !mainModuleName.Succeeded)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't get process information");
                curProc.Dispose();
                return result;
            }

            var processDescription = new VCProcInfo();
            processDescription.PID = activeProcessPid;
            processDescription.FileName = mainModuleFileName.Value;
            processDescription.ModuleName = mainModuleName.Value;

            try
            {
                // Reading the title can throw, for instance when the process has exited since it
                // was opened; that case fails the whole read rather than leaving the title empty.
                processDescription.MainWindowTitle = curProc.MainWindowTitle;
            }
            catch (Exception e) when (e is InvalidOperationException || e is NotSupportedException || e is PlatformNotSupportedException)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get mainwindowTitle: {0}", e);
                curProc.Dispose();
                return result;
            }

            curProc.Dispose();
            return new VCResult<VCProcInfo>(processDescription, true);
        }

        public IVCActiveProcess ToActiveProcess()
        {
            // The window title is not passed on; only id, module name and file name are.
            return new VCActiveProcess(this.PID, this.ModuleName, this.FileName);
        }
    }
}
