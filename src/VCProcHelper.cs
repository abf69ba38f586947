/*
 * Sends window messages to the windows of one process, identified by the id given at construction.
 * Close and SentUserEvent each look the process up through GetProcess. They then walk the windows
 * of every thread of the process with EnumThreadWindows, using a callback that posts WM_CLOSE or
 * WM_USER only to windows whose owning process id matches the stored id. Close hands the work to
 * VCProcCtrl instead when the process has a main window. Each path that obtained a Process
 * disposes it before returning, and failures are reported through the tracer and a false result.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System;
using System.Diagnostics;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{

    /// <summary>
    /// Offers a couple of helper methods to handle process actions
    /// </summary>
    public class VCProcHelper
    {
        /// <summary>
        /// Id of the target process; it is set once in the constructor and compared against the
        /// owner of each enumerated window.
        /// </summary>
        private readonly int _procID;

        /// <summary>
        /// Initializes a new instance of the <see cref="VCProcHelper"/> class.
        /// </summary>
        /// <param name="processId">The process id.</param>
        public VCProcHelper(int processId)
        {
            // No check happens here; a value of zero or below is only rejected later, when
            // GetProcess is called.
            _procID = processId;
        }

        /// <summary>
        /// Callback method from EnumThreadWindows-call
        /// </summary>
        /// <param name="hWnd">Window-Handle</param>
        /// <param name="lParam">Parameter from caller</param>
        /// <returns>bool</returns>
        private bool EnumThreadCallbackWMCLOSE(IntPtr hWnd, IntPtr lParam)
        {
            uint curProcID;
            VCWin32NativeDllWrapper.GetWindowThreadProcessId(hWnd, out curProcID);

            // GetWindowThreadProcessId reports the process owning the window, so windows owned by
            // any other process are left untouched; the int field and the uint local are compared
            // numerically after widening.
            if (_procID == curProcID)
            {
                // Async Sent.
                if (!VCWin32NativeDllWrapper.PostMessage(hWnd, VCWin32NativeDllWrapper.WM_CLOSE, IntPtr.Zero, IntPtr.Zero))
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not send WM_CLOSE to process window!");
                }
            }

            // Returning true tells EnumThreadWindows to continue with the next window, so a failed
            // post does not stop the enumeration.
            return true;
        }

        /// <summary>
        /// Callback method from EnumThreadWindows-call
        /// </summary>
        /// <param name="hWnd">Window-Handle</param>
        /// <param name="lParam">Parameter from caller</param>
        /// <returns>bool</returns>
        private bool EnumThreadCallbackWMUSER(IntPtr hWnd, IntPtr lParam)
        {
            uint curProcID;
            VCWin32NativeDllWrapper.GetWindowThreadProcessId(hWnd, out curProcID);

            // Same ownership filter as the WM_CLOSE callback, applied before posting WM_USER.
            if (_procID == curProcID)
            {
                // Async Sent.
                if (!VCWin32NativeDllWrapper.PostMessage(hWnd, VCWin32NativeDllWrapper.WM_USER, IntPtr.Zero, IntPtr.Zero))
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not sen WM_USER to process window!");
                }
            }

            // Keeps the enumeration going for the remaining windows of the thread.
            return true;
        }

        /// <summary>
        /// Closes the process main window, if no main window is available all windows which belong to the current process get a WM_CLOSE call
        /// </summary>
        /// <returns>
        /// true, if operation was successful or false
        /// </returns>
        public bool Close()
        {
            Process procInstance = GetProcess();
            if (procInstance == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "can't get process by pid!");
                return false;
            }

            // The result separates a failed read of MainWindowHandle from a successful read that
            // yields IntPtr.Zero, which means the process has no main window.
            var mainWindowHandle = GetProcessMainWindowHandle(procInstance);
            if (!mainWindowHandle.Succeeded)
            {
                procInstance.Dispose();
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "error to get mainwindowhandle");
                return false;
            }
            // Without a main window, each window owned by each thread of the process is asked to
            // close; posting is asynchronous, so true is returned without waiting for the windows
            // to close, and individual post failures only show up in the trace.
            if (mainWindowHandle.Value == IntPtr.Zero)
            {
                var procThreadsResult = GetProcessThreads(procInstance);
                if (!procThreadsResult.Succeeded)
                {
                    procInstance.Dispose();
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "error to get process threads");
                    return false;
                }
                foreach (ProcessThread t in procThreadsResult.Value)
                {
                    // The thread id is cast to uint to fit the native thread id.
                    VCWin32NativeDllWrapper.EnumThreadWindows((uint)t.Id, EnumThreadCallbackWMCLOSE, IntPtr.Zero);
                }
            }
            else
            {
                // With a main window present, closing is handed to VCProcCtrl by process id, and a
                // false result from it becomes this method's false.
                var vcProc = new VCProcCtrl();
                if (!vcProc.CloseProcessMainWindow(_procID))
                {
                    procInstance.Dispose();
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not close main window!");
                    return false;
                }
            }

            procInstance.Dispose();
            return true;
        }

        /// <summary>
        /// Sends a WM_USER command to the window
        /// </summary>
        /// <returns>
        /// true, if operation was successful or false
        /// </returns>
        public bool SentUserEvent()
        {
            Process procInstance = GetProcess();
            if (procInstance == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "can't get process by pid!");
                return false;
            }

            // Unlike Close, there is no main-window branch: the windows of every thread are
            // enumerated and each window owned by the process receives WM_USER via PostMessage.
            foreach (ProcessThread t in procInstance.Threads)
            {
                VCWin32NativeDllWrapper.EnumThreadWindows((uint)t.Id, EnumThreadCallbackWMUSER, IntPtr.Zero);
            }

            procInstance.Dispose();
            // The return value only says the process was found; post failures are traced by the
            // callback.
            return true;
        }

        /// <summary>
        /// Get process instance by id
        /// </summary>
        /// <returns>the System.Diagnostics.Process-Instance if succesful, otherwies null</returns>
        private Process GetProcess()
        {
            try
            {

                // Zero and negative ids are rejected before calling GetProcessById.
                if (_procID <= 0)
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "invalid pid!");
                    return null;
                }

                return Process.GetProcessById(_procID);

            }
            catch (ArgumentException e)
            {
                // An ArgumentException here means no running process has this id; both caught
                // exceptions turn into a null result, which callers treat as failure.
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get process: {0}!", e.ToString());

                return null;
            }
            catch (InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get process: {0}!", e.ToString());

                return null;
            }
        }


        private IVCResult<IntPtr> GetProcessMainWindowHandle(Process proc)
        {
            // Prepared failed result, returned as it is for a null process or when reading
            // MainWindowHandle throws one of the listed exceptions.
            var result = new VCResult<IntPtr>(IntPtr.Zero, false);
            if (proc == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Process cant be null");
                return result;
            }
            try
            {
                return new VCResult<IntPtr>(proc.MainWindowHandle, true);
            }
            catch (Exception e) when (e is NotSupportedException || e is PlatformNotSupportedException || e is InvalidOperationException)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get MainWindowHandle: {0}!", e.ToString());

                return result;
            }
        }


        private IVCResult<ProcessThreadCollection> GetProcessThreads(Process proc)
        {
            // Failure is represented by a null collection with Succeeded false; SystemException
            // also covers the platform and invalid-operation cases.
            var result = new VCResult<ProcessThreadCollection>(null, false);
            if (proc == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Process cant be null");
                return result;
            }
            try
            {
                return new VCResult<ProcessThreadCollection>(proc.Threads, true);
            }
            catch (Exception e) when (e is SystemException || e is PlatformNotSupportedException)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get ProcessThreads: {0}!", e.ToString());

                return result;
            }
        }
    }
}
