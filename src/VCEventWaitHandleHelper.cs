/*
 * Wraps one named EventWaitHandle, a system-wide event that processes can use to signal each
 * other, and turns the expected exceptions into boolean results with trace output.
 * CreateEventWaitHandle has to succeed before WaitOne is called, and Dispose releases the handle
 * and clears the field.
 */
using System;
using System.Threading;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCEventWaitHandleHelper : IDisposable
    {
        /// <summary>
        /// Set by CreateEventWaitHandle and cleared by Dispose.
        /// </summary>
        private EventWaitHandle _eventWaitHandle;

        /// <summary>
        /// With a name, the constructor either creates the system event or opens an existing one
        /// with that name, and in the second case initialState has no effect. Any of the four
        /// caught exception types returns false and leaves the field as it was, because the
        /// assignment never happens.
        /// </summary>
        public bool CreateEventWaitHandle(bool initialState, EventResetMode mode, string name)
        {
            try
            {
                //Open an EventWaitHandle with the name as identifier and the given initial state and reset mode
                _eventWaitHandle = new EventWaitHandle(initialState, mode, name);
            }
            catch (System.IO.IOException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot open EventWaitHandle: '{0}'", e.GetType());
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot open EventWaitHandle: '{0}'", e.GetType());
                return false;
            }
            catch (WaitHandleCannotBeOpenedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot open EventWaitHandle: '{0}'", e.GetType());
                return false;
            }
            catch (ArgumentException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot open EventWaitHandle: '{0}'", e.GetType());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only if the event was signaled within the timeout. A timeout and a caught
        /// exception both return false, so only the trace tells them apart. A timeout of -1 waits
        /// without limit, while any other negative value throws ArgumentOutOfRangeException, which
        /// is caught.
        /// </summary>
        public bool WaitOne(int millisecondsTimeOut)
        {
            var ret = false;
            try
            {
                // WaitOne blocks the current thread until the current WaitHandle receives a signal
                ret = _eventWaitHandle.WaitOne(millisecondsTimeOut);
            }
            catch (ObjectDisposedException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not wait for enventWaitHandle: '{0}'", e.GetType());
            }
            catch (ArgumentOutOfRangeException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not wait for enventWaitHandle: '{0}'", e.GetType());
            }
            catch (AbandonedMutexException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not wait for enventWaitHandle: '{0}'", e.GetType());
            }
            catch (InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not wait for enventWaitHandle: '{0}'", e.GetType());
            }
            return ret;
        }

        //------------------------------- IDisposable-Pattern -------------------------------//
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The null check makes a second Dispose call harmless.
            if (disposing && _eventWaitHandle != null)
            {
                _eventWaitHandle.Dispose();
                _eventWaitHandle = null;
            }
        }
    }
}
