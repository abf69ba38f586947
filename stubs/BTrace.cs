// Stand-in of the tracing library (namespace ...SAF.Libraries.Infrastructure.BTrace) that the
// library reaches through src/SLBTracer.cs: each call writes one line, level and text, to
// standard error.
using System;
using System.Globalization;

namespace Siemens.SAF.Libraries.Infrastructure.BTrace
{
    public class SLBTraceLevelProvider
    {
        private readonly string _name;

        private SLBTraceLevelProvider(string name)
        {
            _name = name;
        }

        public static SLBTraceLevelProvider Err() { return new SLBTraceLevelProvider("ERR"); }
        public static SLBTraceLevelProvider Wrn() { return new SLBTraceLevelProvider("WRN"); }
        public static SLBTraceLevelProvider Inf() { return new SLBTraceLevelProvider("INF"); }

        /// <summary>
        /// Callers pass true for notices and false for errors.
        /// </summary>
        public static implicit operator SLBTraceLevelProvider(bool notice)
        {
            return notice ? Inf() : Err();
        }

        public override string ToString()
        {
            return _name;
        }
    }

    public static class SLBTraceTool
    {
        public static void Trace(SLBTraceLevelProvider lvl, string fmt, params int[] args)
        {
            Write(lvl, fmt, Array.ConvertAll(args, a => (object)a));
        }

        public static void TraceX(SLBTraceLevelProvider lvl, string fmt, params object[] args)
        {
            Write(lvl, fmt, args);
        }

        public static void Text(SLBTraceLevelProvider lvl, string fmt, params object[] args)
        {
            Write(lvl, fmt, args);
        }

        private static void Write(SLBTraceLevelProvider lvl, string fmt, object[] args)
        {
            // A format given without arguments is written as it stands.
            string text = args == null || args.Length == 0 ? fmt : string.Format(CultureInfo.InvariantCulture, fmt, args);
            Console.Error.WriteLine("{0} {1}", lvl, text);
        }
    }
}
