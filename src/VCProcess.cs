/*
 * Wraps System.Diagnostics.Process behind IVCProcess and reports failures through IVCResult values
 * and trace output instead of letting the usual exceptions escape. An instance made with the
 * public constructor holds no process and is used to find or start processes. GetProcessesByName,
 * GetProcessById, Start and GetCurrentProcess each return new wrappers, built through the private
 * constructor around a Process. The instance methods then act on that wrapped Process, and each
 * falls back to a failure result when none is held. Each wrapper owns its Process and releases it
 * in Dispose.
 */
using System;
using System.Diagnostics;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCProcess : IVCProcess, IDisposable
    {
        /// <summary>
        /// Null for instances made with the public constructor and after Dispose.
        /// </summary>
        private Process _internalProcess;
        /// <summary>
        /// Zero stands for "no process"; GetMainModuleFileName and GetMainModuleModuleName test for
        /// it.
        /// </summary>
        public int Id => _internalProcess?.Id ?? 0;
        public string WorkingDirectory => GetWorkingDirectory();
        /// <summary>
        /// Returns the Value of the result whatever its success flag says, so without a process id
        /// it is string.Empty.
        /// </summary>
        public string Filename => GetMainModuleFileName().Value;

        public string ProcessName => _internalProcess?.ProcessName;

        public VCProcess()
        {
        }

        /// <summary>
        /// Only the lookup and start methods use this constructor, which hands the Process over to
        /// the new wrapper.
        /// </summary>
        private VCProcess(Process p) : this() // enforce default .ctor
        {
            _internalProcess = p;
        }

        protected virtual void Dispose(bool disposing)
        {
            // After disposal the field is null, so the methods trace "Could not access internal
            // process" and Id reads 0.
            if (disposing && _internalProcess != null)
            {
                _internalProcess.Dispose();
                _internalProcess = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// On success each matching process gets its own wrapper, which the caller owns and should
        /// dispose. No match gives a successful result holding an empty array, and failures return
        /// the parameterless result created at the start.
        /// </summary>
        public IVCResult<IVCProcess[]> GetProcessesByName(string processName)
        {
            IVCResult<IVCProcess[]> res = new VCResult<IVCProcess[]>();

            Process[] processes;
            try
            {
                processes = Process.GetProcessesByName(processName);
            }
            catch (InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get process with name: \"{0}\", Error: \"{1}\"",
                    processName, e.GetType());
                return res;
            }

            if (processes == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get process with name: \"{0}\"", processName);
                return res;
            }

            var retProcesses = new IVCProcess[processes.Length];
            for (var i = 0; i < processes.Length; i++)
                retProcesses[i] = new VCProcess(processes[i]);

            return new VCResult<IVCProcess[]>(retProcesses, true);
        }

        /// <summary>
        /// A process that is not running raises ArgumentException, traced at information level.
        /// Success returns a new wrapper that owns the found Process.
        /// </summary>
        public IVCResult<IVCProcess> GetProcessById(int processId)
        {
            IVCResult<IVCProcess> res = new VCResult<IVCProcess>();

            Process process = null;
            try
            {
                process = Process.GetProcessById(processId);
            }
            catch (ArgumentException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Inf(), "Process with id {0} has not been found, {1}",
                    processId, e.ToString());
                return res;
            }
            catch (InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Process with id {0} has not been started by us, {1}",
                    processId, e.ToString());
                return res;
            }

            if (process == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Wrn(), "Process with id {0} has not been found", processId);
                return res;
            }

            return new VCResult<IVCProcess>(new VCProcess(process), true);
        }

        public IVCResult<string> GetMainModuleFileName()
        {
            IVCResult<string> res = new VCResult<string>(string.Empty, false);

            // With Id 0 the lookup is skipped, and the result holds string.Empty with the success
            // flag false.
            if (Id == 0)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No process id available");
                return res;
            }

            // The using block disposes the helper as soon as its result has been obtained.
            using (var p = new VCProcessWMIHelper(Id))
                return p.GetMainModuleFileName();
        }

        public IVCResult<string> GetMainModuleModuleName()
        {
            IVCResult<string> res = new VCResult<string>(string.Empty, false);

            if (Id == 0)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No process id available");
                return res;
            }

            using (var p = new VCProcessWMIHelper(Id))
                return p.GetMainModuleModuleName();
        }

        /// <summary>
        /// The success flag means the wait itself ran, and the value says whether the process
        /// exited within the timeout. Win32Exception derives from SystemException, so it has to be
        /// caught first, or the code would not compile.
        /// </summary>
        public IVCResult<bool> WaitForExit(int milliseconds)
        {
            IVCResult<bool> res = new VCResult<bool>();

            if (_internalProcess == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not access internal process");
                return res;
            }

            try
            {
                return new VCResult<bool>(_internalProcess.WaitForExit(milliseconds), true);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not check if process exited correctly: {0}", e);
                return res;
            }
            catch (SystemException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not check if process exited correctly: {0}", e);
                return res;
            }

        }


        /// <summary>
        /// The value is false when the close message could not be sent, for example when the
        /// process has no main window. The success flag is still true in that case, because the
        /// call itself ran.
        /// </summary>
        public IVCResult<bool> CloseMainWindow()
        {
            IVCResult<bool> res = new VCResult<bool>();

            if (_internalProcess == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not access internal process");
                return res;
            }

            try
            {
                return new VCResult<bool>(_internalProcess.CloseMainWindow(), true);
            }
            catch (PlatformNotSupportedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not close main window of process: {0}", e);
                return res;
            }
            catch (InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not close main window of process: {0}", e);
                return res;
            }
        }

        /// <summary>
        /// Returns true once Kill returns without an exception. Kill only requests termination, so
        /// WaitForExit is needed to observe that the process is gone.
        /// </summary>
        public bool Kill()
        {
            if (_internalProcess == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not access internal process");
                return false;
            }
            try
            {
                // ProcessName is read before the kill: once the process has exited, reading it
                // throws, which would report a successful kill as a failure.
                string processName = ProcessName;
                this._internalProcess.Kill();
                SLBTracer.Text(SLBTraceLevelProvider.Wrn(), "Killed process {0}", processName ?? "");
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not terminate Process: {0}", e);
                return false;
            }
            catch (NotSupportedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not terminate Process: {0}", e);
                return false;
            }
            catch (InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not terminate Process: {0}", e);
                return false;
            }
            return true;
        }

        public IVCResult<IVCProcess> Start(ProcessStartInfo startInfo)
        {
            IVCResult<IVCProcess> res = new VCResult<IVCProcess>();
            try
            {
                // Process.Start can return null when no new process is started. That gives a
                // wrapper with Id 0 whose methods take their no-process paths; otherwise the new
                // wrapper owns the started process.
                return new VCResult<IVCProcess>(new VCProcess(Process.Start(startInfo)), true);
            }
            catch (ArgumentNullException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException {0}", e);
                return res;
            }
            catch (ObjectDisposedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ObjectDisposedException {0}", e);
                return res;
            }
            catch (InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException {0}", e);
                return res;
            }
            catch (System.IO.FileNotFoundException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "FileNotFoundException {0}", e);
                return res;
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // Only the message of a Win32Exception is logged, while the other cases log the
                // whole exception.
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Win32Exception {0}", e.Message);
                return res;
            }
        }

        /// <summary>
        /// Unlike most methods here, this one catches no exceptions, so any thrown by
        /// WaitForInputIdle reach the caller. It returns true when the process reached an idle
        /// input state within the timeout.
        /// </summary>
        public bool WaitForInputIdle(int milliseconds)
        {
            if (_internalProcess == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not access internal process");
                return false;
            }
            
            return this._internalProcess.WaitForInputIdle(milliseconds);
        }

        /// <summary>
        /// A process without a main window yields IntPtr.Zero with the success flag true, so
        /// callers must check the value as well as the flag.
        /// </summary>
        public IVCResult<IntPtr> GetMainWindowHandle()
        {
            IVCResult<IntPtr> res = new VCResult<IntPtr>();

            if (_internalProcess == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not access internal process");
                return res;
            }

            try
            { 
                return new VCResult<IntPtr>(this._internalProcess.MainWindowHandle, true);
            }
            catch (InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get MainWindowHandle: {0}", e.ToString());
                return res;
            }
            catch (PlatformNotSupportedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get MainWindowHandle: {0}", e.ToString());
                return res;
            }
            catch (NotSupportedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get MainWindowHandle: {0}", e.ToString());
                return res;
            }
        }

        /// <summary>
        /// Each call returns a new wrapper; disposing it frees only that Process object and leaves
        /// the running process alone.
        /// </summary>
        public IVCProcess GetCurrentProcess()
        {
            return new VCProcess(Process.GetCurrentProcess());
        }

        /// <summary>
        /// Without a wrapped process the property access throws NullReferenceException, which is
        /// caught and turned into null. The value comes from the StartInfo of the Process object,
        /// not from a query of the running process.
        /// </summary>
        private string GetWorkingDirectory()
        {
            try
            {
                return this._internalProcess.StartInfo.WorkingDirectory;
            }
            catch (NullReferenceException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get Workingdirectory: {0}", e.ToString());
                return null;
            }
            catch (ArgumentNullException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get Workingdirectory: {0}", e.ToString());
                return null;
            }
        }
    }
}
