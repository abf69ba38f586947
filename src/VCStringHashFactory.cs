using System;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// provides methods to create a string-hashes
    /// </summary>
    public class VCStringHashFactory : IVCStringHashFactory
    {
        private readonly uint ASCII_A = Convert.ToUInt32('A');
        private readonly uint ASCII_Z = Convert.ToUInt32('Z');
        private readonly uint ASCII_a = Convert.ToUInt32('a');
        private readonly uint ASCII_z = Convert.ToUInt32('z');
        private readonly uint ASCII__ = Convert.ToUInt32('_');

        private const uint p = 59;
        private const uint m = 64997;
        private const uint Char_Value_A = 1;
        private const uint Char_Value_a = 27;
        private const int Char_Value__ = 53;

        /// <summary>
        /// Creates a hash from a input string
        /// </summary>
        /// <param name="input">String which should be converted into a hash</param>
        /// <returns>IVCResult of uint with the result of this method</returns>
        public IVCResult<uint> CreateHash(string input)
        {
            IVCResult<uint> result = new VCResult<uint>();

            if (string.IsNullOrEmpty(input))
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "String mustnt be empty!");
                return result;
            }

            // Polynomial hash: sum of value(c_i) * 59^i mod 64997. For "Ab": 1*1 + 28*59 = 1653.
            uint hash = 0;
            uint pPow = 1;

            foreach (char cur in input.ToCharArray())
            {
                var charToAlphabetResult = this.ConvertCharToAlphabet(cur);
                if (!charToAlphabetResult.Succeeded)
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not convert word to hash, some characters are invalid: {0}", input);
                    return result;
                }

                // Both factors stay below m (values up to 53, pPow below 64997), so the product
                // fits in uint before the modulo.
                hash = (hash + (charToAlphabetResult.Value * pPow)) % m;
                // The power is reduced each step so it never grows past m and cannot overflow.
                pPow = (pPow * p) % m;




            }

            // Different strings can give the same hash, since results are limited to 0..64996.
            SLBTracer.Text(SLBTraceLevelProvider.Inf(), "Created Hash: {0} - {1}", input, hash);

            return new VCResult<uint>(hash, true);
        }

        /// <summary>
        /// Converts a character to a hash, with resultranges: A-Z = 1-26;a-z = 27-52; _ = 53
        /// </summary>
        /// <param name="c">Character which should be converted into a hash</param>
        /// <returns>IVCResult of uint with the result of this method</returns>
        private IVCResult<uint> ConvertCharToAlphabet(char c)
        {
            // Only ASCII letters and underscore are accepted; digits, spaces and non-ASCII letters
            // fail the whole hash.
            uint asciiValue = Convert.ToUInt32(c);
            if ((asciiValue >= ASCII_A) && (asciiValue <= ASCII_Z))
            {
                return new VCResult<uint>(asciiValue - ASCII_A + Char_Value_A, true);
            }
            else if ((asciiValue >= ASCII_a) && (asciiValue <= ASCII_z))
            {
                return new VCResult<uint>(asciiValue - ASCII_a + Char_Value_a, true);
            }
            else if (asciiValue == ASCII__)
            {
                return new VCResult<uint>(Char_Value__, true);
            }
            else
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Not a valid character for hash-conversion: {0}", c);
                return new VCResult<uint>();
            }
        }
    }
}
