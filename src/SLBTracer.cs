/*
 * Static pass-throughs that hand level, format and arguments unchanged to SLBTraceTool; the two
 * single-purpose overloads fix the level to the error level, so callers can log errors without
 * building a level provider.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    internal static class SLBTracer
    {
        /// <summary>
        /// Overload for int arguments; object arguments go through TraceX instead.
        /// </summary>
        public static void Trace(SLBTraceLevelProvider lvl, string fmt, params int[] args)
        {
            SLBTraceTool.Trace(lvl, fmt, args);
        }

        public static void TraceX(SLBTraceLevelProvider lvl, string fmt, params object[] args)
        {
            SLBTraceTool.TraceX(lvl, fmt, args);
        }

        public static void Text(SLBTraceLevelProvider lvl, string fmt, params object[] args)
        {
            SLBTraceTool.Text(lvl, fmt, args);
        }

        public static void Trace(string msg)
        {
            SLBTraceTool.Trace(SLBTraceLevelProvider.Err(), msg);
        }

        public static void Err(string fmt, params object[] args)
        {
            SLBTraceTool.Text(SLBTraceLevelProvider.Err(), fmt, args);
        }
    }
}
