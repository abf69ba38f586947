/*
 * Extension methods that round a double to Int64, Int32 or UInt32 with Convert, which rounds to
 * the nearest integer and sends halves to the even one: 2.5 gives 2 and 3.5 gives 4. A value
 * outside the target range, or NaN, is traced and yields 0.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System;

namespace Siemens.VirtualCommisioning.Utilities
{
    public static class VCTypeDoubleConverter
    {
        public static Int64 ToInt64(this double value)
        {
            Int64 result = default(Int64);
            try
            {
                result = Convert.ToInt64(value);
            }
            catch (OverflowException exception)
            {
                SLBTracer.Text(false,
                               "OverflowException converting daouble to int64: {0}",
                               exception.Message);
                result = 0;
            }
            return result;
        }

        public static Int32 ToInt32(this double value)
        {
            Int32 result = default(Int32);
            try
            {
                result = Convert.ToInt32(value);
            }
            catch (OverflowException exception)
            {
                SLBTracer.Text(false,
                               "OverflowException converting daouble to int32: {0}",
                               exception.Message);
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Values from -0.5 upward round to 0 and are accepted, but -0.6 rounds to -1, overflows
        /// and also returns 0, so a 0 result cannot distinguish a real zero from a failure.
        /// </summary>
        public static UInt32 ToUInt32(this double value)
        {
            UInt32 result = default(UInt32);
            try
            {
                result = Convert.ToUInt32(value);
            }
            catch (OverflowException exception)
            {
                SLBTracer.Text(false,
                                "OverflowException converting daouble to uint32: {0}",
                                exception.Message);
                result = 0;
            }
            return result;
        }
    }
}
