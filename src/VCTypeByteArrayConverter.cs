/*
 * Decodes a byte array as UTF-16 little-endian text with Encoding.Unicode; for example, the bytes
 * 0x41 0x00 0x42 0x00 give "AB". A null array, or any decoding error, is traced and returns null
 * instead of throwing.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System;
using System.Text;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Class for converting byte arrays to different types
    /// </summary>
    public static class VCTypeByteArrayConverter
    {
        /// <summary>
        /// Callers cannot tell a null input from a failed decode, since both return null, while an
        /// empty array gives an empty string.
        /// </summary>
        public static String ToUnicodeString(byte[] value)
        {
            String result = null;
            try
            {
                result = Encoding.Unicode.GetString(value);
            }
            catch (ArgumentNullException exception)
            {
                SLBTracer.Text(false,
                               "ArgumentNullException converting byte[] to string: {0}",
                               exception.Message);
                return null;
            }
            catch (DecoderFallbackException exception)
            {
                SLBTracer.Text(false,
                               "DecoderFallbackException converting byte[] to string: {0}",
                               exception.Message);
                return null;
            }
            catch (ArgumentException exception)
            {
                SLBTracer.Text(false,
                               "ArgumentException converting byte[] to string: {0}",
                               exception.Message);
                return null;
            }
            return result;
        }
    }
}
