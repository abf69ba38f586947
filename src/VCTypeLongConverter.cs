/*
 * Extension that narrows a long to Int32 with Convert; a value outside the Int32 range, such as
 * 2147483648, is traced and returned as 0, the same as a real zero.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System;

namespace Siemens.VirtualCommisioning.Utilities
{
    public static class VCTypeLongConverter
    {
        public static Int32 ToInt32(this long value)
        {
            Int32 result = default(Int32);
            try
            {
                result = Convert.ToInt32(value);
            }
            catch (OverflowException exception)
            {
                SLBTracer.Text(false, 
                               "OverflowException converting long to int32: {0}",
                               exception.Message);
                result = 0;
            }
            return result;
        }
    }
}
