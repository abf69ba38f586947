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
            Assert.Equal(0xCBF43926UL, new VCCRC32().GetCRC32(ref data));
            byte[] empty = new byte[0];
            Assert.Equal(0UL, new VCCRC32().GetCRC32(ref empty));
        }
    }
}
