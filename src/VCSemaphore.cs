/*
 * Wraps a named system semaphore so callers can share a counted lock by its name. A Create
 * overload must run first: each one funnels into CreateOrOpen, which creates the semaphore or
 * opens an existing one of that name. Until then, Lock, TryLock and Release trace an invalid
 * semaphore and return false. Lock and TryLock go through LockSem, whose result separates a
 * timeout from a failed wait, and framework exceptions are traced and turned into false rather
 * than thrown.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System;
using System.Security.AccessControl;
using System.Threading;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
  public class VCSemaphore : IVCSemaphore, IDisposable
  {
        /// <summary>
        /// Name handed to the system semaphore; a null or empty name makes every Create call fail
        /// before any handle is made.
        /// </summary>
        private readonly string _semaphoreName;
        /// <summary>
        /// Handle shared by all members; it is null before a successful Create and after Dispose,
        /// which the other members test so they can report an invalid semaphore.
        /// </summary>
        private Semaphore _semaphore;

        public VCSemaphore(string name)
        {
            _semaphoreName = name;
        }

        ~VCSemaphore()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Example: Create(0, 1) under a fresh name makes a semaphore with no free slot, so Lock
        /// waits until some holder calls Release; if the name already exists, that semaphore is
        /// opened and its own counts stay in force.
        /// </summary>
        public bool Create(int initialCount, int maximumCount)
        {
            bool createdNew;
            return this.CreateOrOpen(initialCount, maximumCount, null, out createdNew);
        }

        public bool Create(int initialCount, int maximumCount, SemaphoreSecurity semaphoreSecurity)
        {
            bool createdNew;
            return this.CreateOrOpen(initialCount, maximumCount, semaphoreSecurity, out createdNew);
        }

        public bool Create(int initialCount, int maximumCount, out bool createdNew)
        {
            return this.CreateOrOpen(initialCount, maximumCount, null, out createdNew);
        }

        public bool Release()
        {
            if (_semaphore == null)
            {
                SLBTracer.Trace("Invalid semaphore!");
                return false;
            }

            try
            {
                // Frees one slot; if the count is already at its maximum, as after one extra
                // Release on a (0, 1) semaphore, SemaphoreFullException is traced and false is
                // returned.
                _semaphore.Release();
            }
            catch (SemaphoreFullException exception)
            {
                SLBTracer.Text(false, "SemaphoreFullException: {0}", exception.ToString());
                return false;
            }
            catch (System.IO.IOException exception)
            {
                SLBTracer.Text(false, "IOException: {0}", exception.ToString());
                return false;
            }
            catch (System.UnauthorizedAccessException exception)
            {
                SLBTracer.Text(false, "UnauthorizedAccessException: {0}", exception.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Polls without waiting; because only Value is read, a busy semaphore and a failed wait
        /// both give false.
        /// </summary>
        public bool TryLock()
        {
            return LockSem(0).Value;
        }

        /// <summary>
        /// Returns true only when a slot was acquired: LockSem reports a timeout as Succeeded true
        /// with Value false, which is traced and mapped to false here, while errors give Succeeded
        /// false.
        /// </summary>
        public bool Lock(int timeoutMilliseconds)
        {
            // acquire ownership without timeout is not supported, 
            // use signal.WaitOne() directly instead
            if (timeoutMilliseconds == 0)
            {
                SLBTracer.Text(false, "Semaphore {0}: Timeout ({1} msek)reached.", _semaphoreName,
                    timeoutMilliseconds);
                return false;
            }

            // Any non-zero timeout is passed on as is: -1 makes WaitOne wait without limit, and
            // other negative values raise ArgumentOutOfRangeException, which LockSem turns into a
            // failed result.
            var lockResult = LockSem(timeoutMilliseconds);
            if (lockResult.Succeeded && !lockResult.Value)
            {
                SLBTracer.Text(false, "Semaphore {0}: Timeout ({1} msek)reached.", _semaphoreName,
                    timeoutMilliseconds);
                return false;
            }

            return lockResult.Succeeded;
        }

        /// <summary>
        /// Value tells whether a slot was taken and Succeeded whether the wait itself ran: (true,
        /// true) means acquired, (false, true) means timed out, and (false, false) means no handle
        /// or an exception.
        /// </summary>
        private VCResult<bool> LockSem(int timeoutMilliseconds)
        {
            if (_semaphore == null)
            {
                SLBTracer.Trace("Invalid semaphore!");
                return new VCResult<bool>(false, false);
            }

            try
            {
                if (!_semaphore.WaitOne(timeoutMilliseconds))
                {
                    SLBTracer.Text(true, "Semaphore {0}: Timeout ({1} msek)reached.", _semaphoreName,
                        timeoutMilliseconds);
                    return new VCResult<bool>(false, true);
                }
            }
            catch (ObjectDisposedException exception)
            {
                SLBTracer.Text(false, "ObjectDisposedException: {0}", exception.ToString());
                return new VCResult<bool>(false, false);
            }
            catch (ArgumentOutOfRangeException exception)
            {
                SLBTracer.Text(false, "ArgumentOutOfRangeException: {0}", exception.ToString());
                return new VCResult<bool>(false, false);
            }
            catch (AbandonedMutexException exception)
            {
                SLBTracer.Text(false, "AbandonedMutexException: {0}", exception.ToString());
                return new VCResult<bool>(false, false);
            }
            catch (InvalidOperationException exception)
            {
                SLBTracer.Text(false, "InvalidOperationException: {0}", exception.ToString());
                return new VCResult<bool>(false, false);
            }

            return new VCResult<bool>(true, true);
        }

        public string GetName()
        {
            return _semaphoreName;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Exposes the raw handle, for example for WaitHandle.WaitAny; it is null before Create and
        /// after Dispose.
        /// </summary>
        public WaitHandle GetWaitHandle()
        {
            return _semaphore;
        }

        /// <summary>
        /// Both Dispose and the finalizer close the handle here; clearing the field makes repeated
        /// calls harmless, and later Lock or Release calls report an invalid semaphore.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_semaphore != null)
            {
                _semaphore.Dispose();
                _semaphore = null;
            }
        }

        private bool CreateOrOpen(int initialCount, int maximumCount, SemaphoreSecurity semaphoreSecurity,
            out bool createdNew)
        {
            createdNew = false;
            if (!HasValidName())
            {
                SLBTracer.Trace("Invalid semaphore name!");
                return false;
            }

            try
            {
                // When a semaphore of this name already exists, the framework opens it, ignores
                // initialCount and maximumCount, and sets createdNew to false.
                if (semaphoreSecurity != null)
                    _semaphore = new Semaphore(initialCount, maximumCount, _semaphoreName, out createdNew,
                        semaphoreSecurity);
                else
                    _semaphore = new Semaphore(initialCount, maximumCount, _semaphoreName, out createdNew);
            }
            catch (ArgumentException exception)
            {
                SLBTracer.Text(false, "ArgumentException: {0}", exception.ToString());
                return false;
            }
            catch (System.IO.IOException exception)
            {
                SLBTracer.Text(false, "IOException: {0}", exception.ToString());
                return false;
            }
            catch (System.UnauthorizedAccessException exception)
            {
                SLBTracer.Text(false, "UnauthorizedAccessException: {0}", exception.ToString());
                return false;
            }
            catch (WaitHandleCannotBeOpenedException exception)
            {
                SLBTracer.Text(false, "WaitHandleCannotBeOpenedException: {0}", exception.ToString());
                return false;
            }

            if (createdNew)
                SLBTracer.Text(true, "Semaphore {0} has been created.", _semaphoreName);
            else
                SLBTracer.Text(true, "Semaphore {0} has been opened.", _semaphoreName);

            return true;
        }

        private bool HasValidName()
        {
            return !String.IsNullOrEmpty(_semaphoreName);
        }
    }
}
