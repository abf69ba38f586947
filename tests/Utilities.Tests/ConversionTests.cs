/*
 * Checks the library's checksum, name hash, string, number and log-text conversions against fixed
 * inputs. Each test covers the normal results and also the fallbacks: a failed conversion must
 * return zero, false or null instead of throwing.
 */
using System.Text;
using Siemens.VirtualCommisioning.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void Crc32OfCheckString()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            // The nine ASCII digits are the common CRC-32 check input. An empty array must give 0
            // rather than fail.
            Assert.Equal(0xCBF43926UL, new VCCRC32().GetCRC32(ref data));
            byte[] empty = new byte[0];
            Assert.Equal(0UL, new VCCRC32().GetCRC32(ref empty));
        }

        [Fact]
        public void HashOfName()
        {
            var factory = new VCStringHashFactory();
            var hash = factory.CreateHash("Ab");
            Assert.True(hash.Succeeded);
            // Two fixed values pin down the hash output, so any change to the hashing formula
            // shows up here: "Ab" gives 1653 and a single underscore gives 53.
            Assert.Equal(1653u, hash.Value);
            Assert.Equal(53u, factory.CreateHash("_").Value);
        }

        [Theory]
        [InlineData("")]
        [InlineData(null)]
        [InlineData("a1")]
        [InlineData("a b")]
        [InlineData("\u00e4")]
        public void HashRefusesOtherCharacters(string input)
        {
            // Empty or null input, a digit after a letter, a space and a non-ASCII letter are all
            // refused through Succeeded, not by an exception.
            Assert.False(new VCStringHashFactory().CreateHash(input).Succeeded);
        }

        [Fact]
        public void StringConversions()
        {
            Assert.Equal(42, "42".ToInt32());
            Assert.Equal(4000000000u, "4000000000".ToUInt32());
            Assert.Equal(18446744073709551615UL, "18446744073709551615".ToUInt64());
            Assert.Equal((ushort)65535, "65535".ToUInt16());
            Assert.Equal(1.5, "1.5".ToDouble());
            Assert.True(" true ".ToBool());
            // Unicode bytes are UTF-16 with the low byte first, two bytes per character, so "AB"
            // gives 41 00 42 00.
            Assert.Equal(new byte[] { 0x41, 0, 0x42, 0 }, "AB".ToUnicodeByteArray());
            Assert.Equal(new byte[0], "".ToUnicodeByteArray());
            // The multibyte form uses one byte per character here, so the non-ASCII letter still
            // takes a single byte, 0x3F.
            Assert.Equal(new byte[] { 0x41, 0x62, 0x3F }, "Ab\u00e4".ToMultiByteArray());
            Assert.Equal("AB", VCTypeByteArrayConverter.ToUnicodeString(new byte[] { 0x41, 0, 0x42, 0 }));
        }

        [Fact]
        public void StringConversionFailuresGiveZeroOrNull()
        {
            Assert.Equal(0u, "-1".ToUInt32());
            // The thousands separator is not accepted, so "1,000" fails and falls back to 0.
            Assert.Equal(0, "1,000".ToInt32());
            Assert.Equal(0, "".ToInt32());
            Assert.Equal(0, ((string)null).ToInt32());
            // 65536 is one past the ushort maximum, so the overflow gives 0.
            Assert.Equal((ushort)0, "65536".ToUInt16());
            Assert.False("yes".ToBool());
            Assert.False(((string)null).ToBool());
            Assert.Null(((string)null).ToUnicodeByteArray());
            // ToUnicodeByteArray returns an empty array for "", but this conversion returns null.
            Assert.Null("".ToMultiByteArray());
            Assert.Null(VCTypeByteArrayConverter.ToUnicodeString(null));
        }

        [Fact]
        public void NumberConversionsRoundAndFailToZero()
        {
            // Halves round to the even neighbour: 2.5 goes down to 2, while 3.5 goes up to 4.
            Assert.Equal(2L, 2.5.ToInt64());
            Assert.Equal(4, 3.5.ToInt32());
            Assert.Equal(0u, (-1.0).ToUInt32());
            Assert.Equal(0u, (-0.4).ToUInt32());
            Assert.Equal(0, double.NaN.ToInt32());
            // NaN and out-of-range values, such as 1e300 here or long.MaxValue into int below,
            // give 0 instead of a clamped value.
            Assert.Equal(0L, 1e300.ToInt64());
            Assert.Equal(-5, (-5L).ToInt32());
            Assert.Equal(0, long.MaxValue.ToInt32());
        }

        [Fact]
        public void LogTextOfResultsAndMaps()
        {
            Assert.Equal("VCResult: Value=5, Type=Int32, Result=True", new VCResult<int>(5, true).ToString());
            Assert.Equal("VCByteResult: Value=abc, BytesUsed=3, Type=String, Result=False",
                new VCByteResult<string>("abc", 3, false).ToString());
            Assert.Equal("VCResult: Value=, Type=, Result=False", new VCResult<string>().ToString());
            Assert.Equal("VCByteResult: Value=, BytesUsed=0, Type=, Result=False", new VCByteResult<byte[]>().ToString());
            Assert.Equal("VCActiveProcess: Pid=7, ModuleName=m.exe, FileName=/x/m.exe",
                new VCActiveProcess(7, "m.exe", "/x/m.exe").ToString());
            Assert.Equal("VCActiveProcess: Pid=0, ModuleName=, FileName=", new VCActiveProcess().ToString());
            var map = new VCDictionary<string, object> { { "a", 1.5 }, { "b", null } };
            // Each entry prints as "Key=k, Value=v " with a trailing space, and a null value
            // prints as nothing.
            Assert.Equal("Key=a, Value=1.5 Key=b, Value= ", map.ToString());
        }
    }
}
