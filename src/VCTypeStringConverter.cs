using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System;
using System.Globalization;
using System.Text;

namespace Siemens.VirtualCommisioning.Utilities
{
    public static class VCTypeStringConverter
    {
        /// <summary>
        /// Converts string to bool value.
        /// </summary>
        public static bool ToBool(this string value)
        {
            // Every failure path returns false, so a parse failure cannot be told apart from a
            // parsed "false".
            bool result = false;
            try
            {
                // bool.Parse accepts "True" or "False" case-insensitively, with surrounding
                // whitespace ignored; "1" and "yes" raise FormatException.
                result = bool.Parse(value);
            }
            catch (ArgumentNullException exception)
            {
                SLBTracer.Trace("ArgumentNullException: " + exception.ToString());
                return false;
            }
            catch (FormatException exception)
            {
                SLBTracer.Trace("FormatException: " + exception.ToString());
                return false;
            }
            return result;
        }

        /// <summary>
        /// Converts the string representation of a value to its System.UInt32 equivalent.
        /// </summary>
        public static uint ToUInt32(this string value)
        {
            // Uses the integer number style with invariant culture, so "-1" overflows and "1,000"
            // is a format error; both return 0.
            return ParseString(value, uint.Parse);
        }

        /// <summary>
        /// Converts the string representation of a value to its System.UInt64 equivalent.
        /// </summary>
        public static ulong ToUInt64(this string value)
        {
            return ParseString(value, ulong.Parse);
        }

        /// <summary>
        /// Converts the string representation of a value to its System.Int32 equivalent.
        /// </summary>
        public static int ToInt32(this string value)
        {
            return ParseString(value, int.Parse);
        }

        /// <summary>
        /// Converts the string representation of a value to its System.UInt16 equivalent.
        /// </summary>
        public static ushort ToUInt16(this string value)
        {
            return ParseString(value, ushort.Parse);
        }

        /// <summary>
        /// Converts the string representation of a value to its System.Double equivalent.
        /// </summary>
        public static double ToDouble(this string value)
        {
            // Invariant culture means '.' is the decimal separator: "1.5" gives 1.5, while "1,5"
            // parses as 15 because ',' is read as a thousands separator.
            return ParseString(value, double.Parse);
        }

        /// <summary>
        /// Converts the string representation of value to it's byte array equivalent using
        /// standard .NET Unicode encoding (UTF-16). Every character (2 bytes) is translated 
        /// into 2 bytes.
        /// </summary>
        /// <param name="value">String to be converted into byte array.</param>
        /// <returns>
        /// Unicode encoded bytes on success, null on error (exception encountered, etc).
        /// </returns>
        public static byte[] ToUnicodeByteArray(this string value)
        {
            // Unlike ToMultiByteArray, an empty string succeeds here and gives an empty array.
            // Only null fails.
            byte[] result;
            try
            {
                // Two bytes per UTF-16 code unit, little-endian: "AB" gives 41 00 42 00.
                result = Encoding.Unicode.GetBytes(value);
            }
            catch (ArgumentNullException exception)
            {
                SLBTracer.Text(false, "ArgumentNullException when converting string to byte[]: {0}",
                               exception.ToString());
                return null;
            }
            catch (EncoderFallbackException exception)
            {
                SLBTracer.Text(false, "EncoderFallbackException when converting string to byte[]: {0}",
                               exception.ToString());
                return null;
            }
            return result;
        }

        /// <summary>
        /// Converts the string representation of value to its byte array equivalent using
        /// NCU specific multi-language encoding. Every character (2 bytes) is translated 
        /// into 1 byte.
        /// </summary>
        /// <param name="value">String to be converted into byte array using NCU multi-language encoding.</param>
        /// <returns>
        /// Multi-language encoded bytes on success, null on error (exception encountered, etc).
        /// </returns>
        public static byte[] ToMultiByteArray(this string value)
        {
            byte[] bytesUnicode;

            // An empty string is treated as an error here and gives null, not an empty array.
            if (string.IsNullOrEmpty(value))
            {
                SLBTracer.Text(false, "Invalid string value!");
                return null;
            }
            bytesUnicode = null;
            try
            {
                // The UTF-16 bytes are only an intermediate step; they are converted again right
                // below.
                bytesUnicode = Encoding.Unicode.GetBytes(value);
            }
            catch(ArgumentException exception)
            {
                SLBTracer.Text(false, "ArgumentException: {0}", exception.ToString());
                return null;
            }

            byte[] results = null;
            try
            {
                // Encoding.ASCII uses replacement fallback, so each non-ASCII character becomes
                // '?' (0x3F) instead of throwing. The result has one byte per UTF-16 code unit, so
                // "Ab" gives 41 62.
                results = Encoding.Convert(Encoding.Unicode, Encoding.ASCII, bytesUnicode);
            }
            catch (ArgumentNullException exception)
            {
                SLBTracer.Text(false, "ArgumentNullException: {0}", exception.ToString());
                return null;
            }
            catch (ArgumentOutOfRangeException exception)
            {
                SLBTracer.Text(false, "ArgumentOutOfRangeException: {0}", exception.ToString());
                return null;
            }
            catch (DecoderFallbackException exception)
            {
                SLBTracer.Text(false, "DecoderFallbackException: {0}", exception.ToString());
                return null;
            }
            catch (EncoderFallbackException exception)
            {
                SLBTracer.Text(false, "EncoderFallbackException: {0}", exception.ToString());
                return null;
            }
            return results;
        }

        /// <summary>
        /// Shared parse path for the numeric converters. Null, empty, malformed or out-of-range
        /// input logs and returns default(T), which is 0, so callers cannot tell a failure from a
        /// parsed zero.
        /// </summary>
        private static T ParseString<T>(this string value, Func<string, IFormatProvider, T> converter)
        {
            if (string.IsNullOrEmpty(value))
            {
                SLBTracer.Text(false, "Invalid string value!");
                return default(T);
            }

            var result = default(T);
            try
            {
                // Always parses with invariant culture, so results do not depend on the machine's
                // regional settings.
                result = converter(value, CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException exception)
            {
                SLBTracer.Text(false, "ArgumentNullException: " + exception.ToString());
                return default(T);
            }
            catch (FormatException exception)
            {
                SLBTracer.Text(false, "FormatException: " + exception.ToString());
                return default(T);
            }
            catch (OverflowException exception)
            {
                SLBTracer.Text(false, "OverflowException: " + exception.ToString());
                return default(T);
            }

            return result;
        }
    }
}
