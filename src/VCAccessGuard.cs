/*
 * Guards a shared resource with a one-slot semaphore. Callers pair RequestAccessSemaphor, which
 * blocks until the slot is free, with ReleaseAccessSemaphor once their work is done. Both methods
 * report failures as false after writing an error trace, instead of throwing. After Dispose both
 * return false, because the semaphore field is then null.
 */
using System;
using System.Threading;

using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCAccessGuard : IDisposable
    {
        #region member

        private SemaphoreSlim _accessSemaphor;

        public VCAccessGuard()
        {
            // Initial and maximum count 1 make this a mutual-exclusion lock. A semaphore has no
            // owning thread, so a second Request from the same thread blocks until some caller
            // releases.
            _accessSemaphor = new SemaphoreSlim(1, 1);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region interfaces to access


        #region lock and unlock functions

        public bool ReleaseAccessSemaphor()
        {
            if (_accessSemaphor == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(),"Failed to access semaphor!");
                return false;
            }

            try
            {
                // Releasing while the count is already 1 raises SemaphoreFullException, so a
                // release without a matching request returns false instead of raising the count
                // above one.
                _accessSemaphor.Release();
            }
            catch (ObjectDisposedException ex)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(),"ObjectDisposedException: " + ex.ToString());
                return false;
            }
            catch (SemaphoreFullException ex)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(),"SemaphoreFullException: " + ex.ToString());
                return false;
            }

            return true;
        }

        public bool RequestAccessSemaphor()
        {
            if (_accessSemaphor == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(),"Failed to access semaphor!");
                return false;
            }

            try
            {
                _accessSemaphor.Wait();
            }
            catch (ObjectDisposedException ex)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(),"ObjectDisposedException: " + ex.ToString());
                return false;
            }

            return true;
        }

        #endregion

        #endregion

        #region dispose pattern

        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the semaphore; the false case leaves it
            // untouched.
            if (!disposing)
            {
                return;
            }

            if (_accessSemaphor != null)
            {
                _accessSemaphor.Dispose();
                _accessSemaphor = null;
            }
        }

        #endregion
    }
}
