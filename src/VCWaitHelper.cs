/*
 * Lets a thread wait without blocking its WPF dispatcher. WaitForCondition re-checks a caller's
 * predicate, and between checks DoEvents runs one nested dispatcher frame so that timers, queued
 * delegates and async continuations on this thread keep executing. Sleep, by contrast, blocks the
 * thread outright.
 */
using System;
using System.Threading;
using System.Windows.Threading;                
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualCommisioning.Utilities
{
  public class VCWaitHelper : IVCWaitHelper
  {
        public VCWaitHelper()
        {
        }

        /// <summary>
        /// There is no timeout: the method returns true only once the predicate holds and loops
        /// forever if it never does; false means only that the predicate was null.
        /// </summary>
        public bool WaitForCondition(Func<bool> conditionCheckFunc)
        {
            if (conditionCheckFunc == null)
            {
                SLBTracer.Trace("Don't know how to check condition!");
                return false;
            }

            // loop till the condition we're waiting for is not met...
            while (!(conditionCheckFunc()))
            {
                // this will handle the timers, delegates execution, async calls, etc...
                DoEvents();
            }

            return true;
        }

        public bool Sleep(int millisecondsTimeout)
        {
            if (millisecondsTimeout < 0)
            {
                SLBTracer.Trace("Negative time isn't supported!");
                return false;
            }

            try
            {
                Thread.Sleep(millisecondsTimeout);
            }
            catch (ArgumentOutOfRangeException exception)
            {
                SLBTracer.Text(false, "ArgumentOutOfRangeException: {0}",
                    exception.ToString());
                return false;
            }

            return true;
        }

        private void DoEvents()
        {
            // ExitFrame is queued at Background priority, below the usual work items, so PushFrame
            // processes pending higher-priority work first and returns once ExitFrame clears
            // Continue.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }
    }
}
