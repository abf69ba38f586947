using System.Diagnostics;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Implements process control through the injected file, path and process helpers; any of them
    /// may be null, so every public method checks the one it needs and reports failure instead of
    /// throwing.
    /// </summary>
    internal class VCProcCtrlImpl : IVCProcCtrl
    {
        private readonly ISUFile _file;
        private readonly ISUPath _path;
        private readonly IVCProcess _process;

        public VCProcCtrlImpl(ISUFile file, ISUPath path, IVCProcess process)
        {
            _file = file;
            _path = path;
            _process = process;
        }

        /// <summary>
        /// Returns if a process is running
        /// <para>Match also the file name and the file path of the running process and the others overloads</para>
        /// </summary>
        public IVCResult<bool> IsActiveProcess(string processName, string executableFilePath, string executableName)
        {
            // A failed result here means the lookup could not be made, which is different from a
            // succeeded result with value false, meaning no matching process is running.
            if (_process == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access process helper!");
                return new VCResult<bool>();
            }

            var processes = _process.GetProcessesByName(processName);
            if (!processes.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get process with name: \"{0}\"", processName);
                return new VCResult<bool>();
            }

            // An empty array is not an error: the loop is skipped and the call succeeds with
            // false.
            if (processes.Value.Length > 0)
            {
                // Several processes can share a name, so each is checked against the expected
                // module name and file path; the first one that matches ends the search.
                foreach (var proc in processes.Value)
                {
                    // create a new process information from every found process
                    var processInformation = new VCProcInfo(proc.Id, executableName, executableFilePath);
                    if (IsActiveProcess(processInformation))
                    {
                        return new VCResult<bool>(true, true);
                    }
                }
            }

            return new VCResult<bool>(false, true);
        }

        /// <summary>
        /// Returns if a process is running
        /// </summary>
        public bool IsActiveProcess(IVCProcInfo processInformation)
        {
            if (_process == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access process helper!");
                return false;
            }

            if (processInformation == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Process information mustn't be null!");
                return false;
            }

            var processRes = _process.GetProcessById(processInformation.PID);
            if (!processRes.Succeeded)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get process!");
                return false;
            }

            // The process handle is owned here and released on every return path, including the
            // mismatch returns.
            using (var process = processRes.Value)
            {
                var processFileNameRes = process.GetMainModuleFileName();
                // Both the lookup and the comparison must pass; a process whose main module cannot
                // be read counts as not matching. The comparison is exact and case-sensitive, so a
                // path differing only in letter case is a mismatch.
                if (!processFileNameRes.Succeeded || processFileNameRes.Value != processInformation.FileName)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Wrn(), "Process file name mismatch (found {0}, should be {1})",
                        processFileNameRes.Value, processInformation.FileName);
                    return false;
                }

                var processModuleNameRes = process.GetMainModuleModuleName();
                if (!processModuleNameRes.Succeeded ||
                    processModuleNameRes.Value != processInformation.ModuleName)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Wrn(),
                        "Process module name mismatch (found {0}, should be {1})",
                        processModuleNameRes.Value, processInformation.ModuleName);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Waits for a running process to exit, if the processId is valid
        /// </summary>
        public bool WaitForClose(int processId, int maxWaitTime)
        {
            if (_process == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access process helper!");
                return false;
            }

            var processRes = _process.GetProcessById(processId);
            if (!processRes.Succeeded)
            {
                // A process id that cannot be resolved is treated as already exited, so this
                // returns true rather than false.
                SLBTracer.Trace(SLBTraceLevelProvider.Inf(), "Process doesn't exist - don't have to wait close");
                return true;
            }

            using (var process = processRes.Value)
            {
                var waitRes = process.WaitForExit(maxWaitTime);
                if (!waitRes.Succeeded)
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not wait for process exit!");
                    return false;
                }

                // A false value means the timeout ran out while the process was still alive, which
                // is reported as failure.
                if (!waitRes.Value)
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Process has not closed in time!");
                    return false;
                }

                SLBTracer.Trace(SLBTraceLevelProvider.Inf(), "Process has closed");
                return waitRes.Value;
            }
        }

        /// <summary>
        /// Closes the main window of the given process
        /// </summary>
        public bool CloseProcessMainWindow(int processId)
        {
            if (_process == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access process helper!");
                return false;
            }

            var processRes = _process.GetProcessById(processId);
            if (!processRes.Succeeded)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get process!");
                return false;
            }
            using (var process = processRes.Value)
            {
                // Closing the main window only asks the process to close; the value tells whether
                // the request was sent, not whether the process exited, so callers needing the
                // exit should follow with WaitForClose.
                var closeRes = process.CloseMainWindow();
                if (!closeRes.Succeeded)
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not close process!");
                    return false;
                }
                return closeRes.Value;
            }
        }

        /// <summary>
        /// Terminates the given process
        /// </summary>
        public bool TerminateProcess(IVCProcInfo processInformation)
        {
            // The process information must not be null, because its PID is read without a check.
            if (!TerminateProcess(processInformation.PID))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Process {0} ({1}) could not be terminated!",
                    processInformation.PID, processInformation.ModuleName);
                return false;
            }

            // Both outcomes are traced at error level, so a successful termination also shows up
            // as an error in the trace.
            SLBTracer.Text(SLBTraceLevelProvider.Err(), "Process {0} ({1}) has been terminated successfull",
                processInformation.PID, processInformation.ModuleName);
            return true;
        }

        /// <summary>
        /// Terminates the process with the given id
        /// </summary>
        public bool TerminateProcess(int processId)
        {
            if (_process == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access process helper!");
                return false;
            }

            var processRes = _process.GetProcessById(processId);
            if (!processRes.Succeeded)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get process!");
                return false;
            }

            using (var process = processRes.Value)
            {
                var result = process.Kill();
                if (result)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Process with id {0} has been terminated successfull",
                        processId);
                }
                else
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot terminate process with id {0}", processId);
                }
                return result;
            }
        }

        /// <summary>
        /// Starts the given given process with the arguments
        /// </summary>
        public bool StartProcess(string executableFilePath, string processArguments)
        {
            if (_process == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access process helper!");
                return false;
            }

            // Unlike the other start methods, this one sets no working directory and does not
            // check that the file exists, so the new process inherits the caller's current
            // directory.
            var result = _process.Start(new ProcessStartInfo(executableFilePath, processArguments));
            if (!result.Succeeded)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not start process!");
                return false;
            }

            // Only the handle is released here; the started process keeps running.
            result.Value.Dispose();
            return true;
        }

        /// <summary>
        /// Starts the given given process with the arguments and returns the process id
        /// <remarks>
        ///     <para>The work directory of the new process will be the folder of the executable file</para>
        /// </remarks>
        /// </summary>
        public IVCResult<int> StartProcessAndGetProcessId(string executableFilePath, string processArguments)
        {
            var result = new VCResult<int>();

            if (_process == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access process helper!");
                return result;
            }

            // A null start info covers a missing helper, a path that cannot be resolved and a
            // missing executable file; all of them end in a failed result.
            var info = CreateProcessStartInfoWithWorkingDirectory(executableFilePath, processArguments);
            if (info == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot get ProcessStartInfo!");
                return result;
            }

            var processRes = _process.Start(info);
            if (!processRes.Succeeded)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not start process!");
                return result;
            }

            //dispose process
            using (var process = processRes.Value)
            {
                // The id is read before the handle is disposed by the using block, so the returned
                // value stays valid after disposal.
                return new VCResult<int>(process.Id, true);
            }
        }

        /// <summary>
        /// Starts the given given UI process with the arguments and returns a process information about the started process
        /// <para>The result fails, if the process was not ready in the wait time</para>
        /// <remarks>
        ///     <para>The work directory of the new process will be the path of the executable file!</para>
        ///     <para>The parameter <paramref name="waitForInputIdleTime"/> specifies the amount of time (in milliseconds) to wait for the associated process to become input idle.</para>
        /// </remarks>
        /// </summary>
        public IVCResult<IVCProcInfo> StartUIProcess(string executableFilePath, string processArguments, int waitForInputIdleTime)
        {
            // A null start info from the helper is passed on unchecked, so failures to build it
            // surface as a start failure in the call below.
            var startInfo = CreateProcessStartInfoWithWorkingDirectory(executableFilePath, processArguments);
            return StartProcess(startInfo, true, waitForInputIdleTime);
        }

        /// <summary>
        /// Creates a ProcessStartInfo with a working directory set to the location of the executable file
        /// </summary>
        private ProcessStartInfo CreateProcessStartInfoWithWorkingDirectory(string executableFilePath, string processArguments)
        {
            // Relative paths are resolved to a full path first, so the existence check and the
            // working directory both refer to the same absolute file. For example, "tools\\a.exe"
            // becomes a full path whose folder is used as the working directory.
            if (_file == null || _path == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access helpers!");
                return null;
            }

            var fullExePath = _path.GetFullPath(executableFilePath);
            if (!fullExePath.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get full path for file: {0}", executableFilePath);
                return null;
            }

            if (!_file.Exists(fullExePath.Value))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "No executable found at path: {0}", executableFilePath);
                return null;
            }

            var dirPath = _path.GetDirectoryName(fullExePath.Value);
            if (!dirPath.Succeeded)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not determine working directory");
                return null;
            }

            // System.Diagnostics.ProcessStartInfo
            return new ProcessStartInfo(fullExePath.Value, processArguments) { WorkingDirectory = dirPath.Value };
        }

        /// <summary>
        /// Starts a process with the given start info and returns the process information about the started process
        /// <para>The result fails, if the process was not ready in the wait time</para>
        /// </summary>
        /// <param name="startInfo">The start info of the process</param>
        /// <param name="waitForInputIdle">Should the creation wait that the process is ready for ui input</param>
        /// <param name="waitForInputIdleTime">How long should we wait for the process to enter to input idle state (in ms or -1 for infinity)</param>
        private IVCResult<IVCProcInfo> StartProcess(ProcessStartInfo startInfo, bool waitForInputIdle, int waitForInputIdleTime)
        {
            var result = new VCResult<IVCProcInfo>();

            if (_process == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access process helper!");
                return result;
            }

            var processRes = _process.Start(startInfo);
            if (!processRes.Succeeded)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not start process!");
                return result;
            }

            // The id is copied out of the using block because the handle is disposed before the
            // process information is read.
            int processId = 0;
            using (var process = processRes.Value)
            {
                // wait for process end loading
                if (waitForInputIdle && !process.WaitForInputIdle(waitForInputIdleTime))
                {
                    // log
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Process did not enter input idle in {0} ms",
                        waitForInputIdleTime);
                    return result;
                }

                // get process id
                processId = process.Id;
            }

            // An id of 0 is treated as not obtained and ends in a failed result.
            if (processId == 0)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get a process id!");
                return result;
            }

            // The process information is read freshly from the id rather than from the start info,
            // so it reflects the process that actually started.
            var processInfo = VCProcInfo.ReadProcessInformation(processId, waitForInputIdleTime);
            if (!processInfo.Succeeded)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not determine process information!");
                return result;
            }

            return new VCResult<IVCProcInfo>(processInfo.Value, true);
        }
    }
}
