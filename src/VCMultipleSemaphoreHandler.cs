/*
 * Holds an array of wait handles and blocks the calling thread until any one of them is signalled,
 * reporting which one through a result object. HasHandlesToWaitFor lets a caller skip WaitAny when
 * the array is null or empty, two cases that WaitAny would only report as a traced failure.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System;
using System.Threading;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCMultipleSemaphoreHandler
    {
        /// <summary>
        /// The array is kept as passed in, not copied, so later changes to the caller's array are
        /// seen by both methods.
        /// </summary>
        private WaitHandle[] _waitSemHandles;

        public VCMultipleSemaphoreHandler(WaitHandle[] waitSemaphoreHandles)
        {
            _waitSemHandles = waitSemaphoreHandles;
        }

        /// <summary>
        /// Check if there are handles to wait for
        /// </summary>
        /// <returns>
        /// True in case there are handles to wait for
        /// False in other cases
        /// </returns>
        public bool HasHandlesToWaitFor()
        {
            // A null array means there is nothing to wait for; WaitAny would fail on it with
            // ArgumentNullException.
            if (_waitSemHandles == null)
            {
                return false;
            }

            try
            {
                if (_waitSemHandles.Length == 0)
                {
                    return false;
                }
            }
            catch (System.OverflowException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "VCMultipleSemaphoreHandler: {0}", e.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wait for any node to answer
        /// </summary>
        /// <returns>
        /// Success result with Index of node in list which answered 
        /// or fail result in case of error.
        /// </returns>
        public VCResult<int> WaitAny()
        {
            // Preset to failure with index 0; every handler below returns this value.
            VCResult<int> res = new VCResult<int>(0, false);

            try
            {
                // With Timeout.Infinite the call blocks until a handle is signalled and yields
                // that handle's array index. When several are signalled, the lowest index is
                // returned, and for a semaphore the wait takes one count.
                res = new VCResult<int>(WaitHandle.WaitAny(_waitSemHandles, Timeout.Infinite), true);
            }
            catch (System.ArgumentNullException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "VCMultipleSemaphoreHandler: Wait for any Semaphore -> ArgumentNullException: {0}", e.ToString());
                return res;
            }
            catch (System.NotSupportedException e)
            {
                // Raised when the array holds more handles than the platform allows in a single
                // wait (64).
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "VCMultipleSemaphoreHandler: Wait for any Semaphore -> NotSupportedException: {0}", e.ToString());
                return res;
            }
            catch (System.ArgumentOutOfRangeException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "VCMultipleSemaphoreHandler: Wait for any Semaphore -> ArgumentOutOfRangeException: {0}", e.ToString());
                return res;
            }
            catch (System.Threading.AbandonedMutexException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "VCMultipleSemaphoreHandler: Wait for any Semaphore -> AbandonedMutexException: {0}", e.ToString());
                return res;
            }
            catch (System.ArgumentException e)
            {
                // This handler comes after ArgumentNullException and ArgumentOutOfRangeException,
                // which derive from it; an empty array lands here.
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "VCMultipleSemaphoreHandler: Wait for any Semaphore -> ArgumentException: {0}", e.ToString());
                return res;
            }
            catch (System.InvalidOperationException e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "VCMultipleSemaphoreHandler: Wait for any Semaphore -> InvalidOperationException: {0}", e.ToString());
                return res;
            }

            return res;
        }
    }
}
