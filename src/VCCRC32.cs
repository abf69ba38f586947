/*
 * Computes the reflected CRC-32 of a byte array. The constructor builds a 256-entry lookup table
 * once from polynomial 0x04C11DB7, and GetCRC32 then processes one input byte per table lookup.
 */
namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// CRC32 Checksum Calculation
    /// </summary>
    public class VCCRC32
    {
        #region Member Variables

        ulong[] m_ulCRC32Table = new ulong[256];

        #endregion

        #region CRC32 Public Member Function

        /// <summary>
        /// Constructor
        /// </summary>
        public VCCRC32()
        {
            Init_CRC32_Table();
        }

        /// <summary>
        /// Get buffer CRC32 value
        /// </summary>
        public ulong GetCRC32(ref byte[] dataByteArray)
        {
            // The register starts at all ones and is inverted at the end, so an empty array yields
            // 0xffffffff ^ 0xffffffff = 0. A null array throws when Length is read.
            ulong ulOutCRC32 = 0xffffffff;
            ulong i = 0;
            ulong ulBufLength = (ulong)dataByteArray.Length;

            while (ulBufLength-- > 0)
            {
                // The table index is the low register byte XOR the data byte, which always lies
                // between 0 and 255.
                ulOutCRC32 = (ulOutCRC32 >> 8) ^
                    m_ulCRC32Table[(ulOutCRC32 & 0xFF) ^ dataByteArray[i++]];
            }

            return (ulOutCRC32 ^ 0xffffffff);
        }

        #endregion

        #region Private Functions

        private void Init_CRC32_Table()
        {
            ulong ulPolynomial = 0x04C11DB7;
            ulong ulTABPolynomial;
            const byte bCR32BitWide = 32;
            ulong ulCR32Bitvalues;

            for (ulong i = 0; i <= 0xFF; i++)
            {
                // Each index is bit-reversed, run through eight polynomial steps from the top bit,
                // then reversed back over 32 bits. For example, Reflect(1, 8) gives 0x80.
                ulTABPolynomial = this.Reflect(i, 8);
                m_ulCRC32Table[i] = ulTABPolynomial << 24;
                for (int j = 0; j < 8; j++)
                {
                    ulCR32Bitvalues = 0;
                    if ((m_ulCRC32Table[i] & 0x80000000) > 0)
                    {
                        ulCR32Bitvalues = ulPolynomial;
                    }
                    m_ulCRC32Table[i] = (m_ulCRC32Table[i] << 1) ^ ulCR32Bitvalues;
                }
                // The ulong shifts can push bits above bit 31; they are dropped here because
                // Reflect reads only the lowest 32 bits.
                m_ulCRC32Table[i] = this.Reflect(m_ulCRC32Table[i], bCR32BitWide);
            }
        }

        private ulong Reflect(ulong ulRef, byte ch)
        {
            ulong ulvalue = 0;
            for (int i = 1; i < (ch + 1); i++)
            {
                if ((ulRef & 1) > 0)
                {
                    ulvalue = ulvalue | (1UL << (ch - i));
                }

                ulRef >>= 1;
            }

            return ulvalue;
        }

        #endregion
    }
}
