/*
 * Polls for a process by id, building and disposing a fresh VCProcessWMIHelper on each attempt and
 * sleeping 100 ms between attempts, until the existence check succeeds or the attempt budget
 * passes the limit.
 */
using System.Threading;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    internal class VCProcessWaitHelper
    {
        /// <summary>
        /// Waits that the modules of process gets loaded
        /// </summary>
        /// <param name="processId">The process id to wait for loaded modules</param>
        /// <param name="maxTimeToWait">The max time in ms to wait</param>
        public bool WaitForProcessModules(int processId, int maxTimeToWait)
        {
            // A zero or negative limit fails before any probe is made.
            if (maxTimeToWait <= 0)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Time to wait must be larger than 0");
                return false;
            }

            int baseSleepTime = 100;
            int factor = 1;

            do
            {
                IVCResult<bool> res = null;

                using (VCProcessWMIHelper processHelper = new VCProcessWMIHelper(processId))
                {
                    res = processHelper.ExistsProcess();
                }

                if (res.Succeeded && res.Value)
                    return true;

                // The sleep never grows; factor only counts attempts. With maxTimeToWait 350 the
                // fourth failed probe stops the loop, since 400 > 350, after 300 ms of sleep.
                if (baseSleepTime * factor > maxTimeToWait)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Process took too long!");
                    return false;
                }

                SLBTracer.Text(SLBTraceLevelProvider.Wrn(), "Couldnt load modules of process yet, waiting a little!");
                Thread.Sleep(baseSleepTime);
                factor++;

            } while (true);
        }
    }
}
