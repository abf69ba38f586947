/*
 * Exercises VCShmHelper and VCNcuShmHeader against named shared memory, mostly by pairing a
 * writing helper with a second helper opened on the same name. Each test takes a fresh GUID-based
 * name so runs never collide on an existing block. The assertions pin down sizes, byte counts,
 * refusals on bad ranges and input, and the order create, open, write, read, close.
 */
using System;
using Siemens.VirtualCommisioning.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class SharedMemoryTests
    {
        private static string UniqueName()
        {
            // The "N" format gives 32 hex digits without dashes, so the name is a plain
            // alphanumeric string.
            return "shm" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void CreateWriteAndReadFromASecondHelper()
        {
            // The reader is built with true, which RefusalsAndRanges shows is the read-only mode.
            string name = UniqueName();
            using (var writer = new VCShmHelper(false))
            using (var reader = new VCShmHelper(true))
            {
                Assert.True(writer.CreateSharedMemory(name, 100));
                // A request for 100 bytes yields 32768, so the helper rounds the size up rather
                // than using it as given.
                Assert.Equal(32768UL, writer.ByteSize);
                Assert.True(reader.OpenSharedMemory(name, writer.ByteSize));

                // Each write reports the bytes it used: an int takes 4 and four shorts take 8, so
                // the array at offset 4 ends at 12.
                Assert.Equal(4u, writer.Write(-7, 0).Value);
                Assert.Equal(8u, writer.WriteArray<short>(4, new short[] { 1, 2, 3, 4 }).Value);
                // "AB" plus a terminator is 3 characters at 2 bytes each, hence 6; ReadString
                // below takes its length in characters and returns the terminator too.
                Assert.Equal(6u, writer.WriteTerminatedString("AB", 20).Value);
                // The multi-byte form spends one byte per character here, 3 for "NCU", with no
                // terminator counted.
                Assert.Equal(3u, writer.WriteMultiByteString("NCU", 40).Value);
                Assert.True(writer.WriteBit(true, 50, 3));
                Assert.True(writer.WriteBit(true, 50, 0));
                // Bit 0 is set and then cleared, so only bit 3 stays and the byte at 50 reads
                // 0x08.
                Assert.True(writer.WriteBit(false, 50, 0));

                var value = reader.Read<int>(0);
                Assert.Equal(-7, value.Value);
                Assert.Equal(4u, value.BytesUsed);
                Assert.Equal(new short[] { 1, 2, 3, 4 }, reader.ReadArray<short>(4, 4).Value);
                Assert.Equal("AB\0", reader.ReadString(20, 3).Value);
                var multiByte = reader.ReadMultiByteString(40, 8);
                Assert.Equal("NCU", multiByte.Value);
                // The text stops at "NCU", yet BytesUsed reports all 8 requested bytes, not the 3
                // characters.
                Assert.Equal(8u, multiByte.BytesUsed);
                Assert.Equal((byte)0x08, reader.Read<byte>(50).Value);
                Assert.True(reader.ReadBit(50, 3).Value);
                Assert.False(reader.ReadBit(50, 0).Value);

                Assert.True(writer.CloseSharedMemory());
                Assert.False(writer.IsReady());
                // A second close is reported as failure, and reads fail once the block is closed.
                Assert.False(writer.CloseSharedMemory());
                Assert.False(writer.Read<int>(0).Succeeded);
            }
        }

        [Fact]
        public void ResizeKeepsTheData()
        {
            using (var shm = new VCShmHelper(false))
            {
                Assert.True(shm.CreateSharedMemory(UniqueName(), 32768));
                // A long at 32760 fills the last 8 bytes of the 32768-byte block.
                Assert.True(shm.Write(123456789L, 32760).Succeeded);
                // Shrinking is not applied: the call succeeds but ByteSize stays 32768.
                Assert.True(shm.ResizeSharedMemory(100));
                Assert.Equal(32768UL, shm.ByteSize);
                Assert.True(shm.ResizeSharedMemory(40000));
                // Growing to 40000 rounds up to 65536 and keeps the long written near the old end.
                Assert.Equal(65536UL, shm.ByteSize);
                Assert.Equal(123456789L, shm.Read<long>(32760).Value);
                // An int at 65532 ends exactly at 65536, proving the new size is usable.
                Assert.True(shm.Write(1, 65532).Succeeded);
            }
        }

        [Fact]
        public void RefusalsAndRanges()
        {
            string name = UniqueName();
            using (var owner = new VCShmHelper(false))
            using (var readOnly = new VCShmHelper(true))
            using (var other = new VCShmHelper(false))
            {
                // Opening fails while no block of that name exists yet.
                Assert.False(readOnly.OpenSharedMemory(name, 32768));
                Assert.False(owner.CreateSharedMemory(name, 0));
                Assert.True(owner.CreateSharedMemory(name, 1));
                // A second creator of the same name is refused while the owner holds it.
                Assert.False(new VCShmHelper(false).CreateSharedMemory(name, 1));

                Assert.True(readOnly.OpenSharedMemory(name, 32768));
                Assert.True(readOnly.IsReadOnly());
                Assert.False(readOnly.Write(1, 0).Succeeded);
                Assert.False(readOnly.WriteArray(0, new byte[] { 1 }).Succeeded);
                Assert.False(readOnly.WriteString("a", 0).Succeeded);
                Assert.False(readOnly.WriteMultiByteString("a", 0).Succeeded);
                Assert.False(readOnly.WriteBit(true, 0, 0));

                Assert.True(other.OpenSharedMemory(name, 32768));
                // A helper that only opened the block cannot resize it.
                Assert.False(other.ResizeSharedMemory(65536));

                // Range checks are inclusive of the end: 32764 + 4 = 32768 fits, 32765 + 4 = 32769
                // does not.
                Assert.True(owner.Write(1, 32764).Succeeded);
                Assert.False(owner.Write(1, 32765).Succeeded);
                Assert.False(owner.Read<int>(32765).Succeeded);
                // 32760 + 9 = 32769 overruns by one byte.
                Assert.False(owner.ReadArray<byte>(32760, 9).Succeeded);
                // Zero-length array reads and empty or null arrays and strings are refused.
                Assert.False(owner.ReadArray<byte>(0, 0).Succeeded);
                Assert.False(owner.WriteArray(0, new byte[0]).Succeeded);
                Assert.False(owner.WriteArray<byte>(0, null).Succeeded);
                Assert.False(owner.WriteString("", 0).Succeeded);
                Assert.False(owner.WriteMultiByteString(null, 0).Succeeded);
                // Bit indexes run 0 to 7 only.
                Assert.False(owner.WriteBit(true, 0, 8));
                Assert.False(owner.ReadBit(32768, 0).Succeeded);
                Assert.False(owner.ReadMultiByteString(0, 0).Succeeded);
                // Unlike the array case, a zero-length string read succeeds with an empty string.
                Assert.Equal("", owner.ReadString(0, 0).Value);
                // One 2-byte character fits at 32766 but not at 32767.
                Assert.True(owner.ReadString(32766, 1).Succeeded);
                Assert.False(owner.ReadString(32767, 1).Succeeded);
            }
        }

        [Fact]
        public void NcuHeaderWrittenAndReadBack()
        {
            using (var shm = new VCShmHelper(false))
            {
                // The header size is a small request, so the block is still rounded to 32768.
                Assert.True(shm.CreateSharedMemory(UniqueName(), (ulong)VCNcuShmHeader.ByteSize()));
                // A longer name is written first so the later write must fully replace it; reading
                // "NCU2" shows no leftover characters.
                Assert.True(new VCNcuShmHeader(3, "SIMNCU_AXIS_1").WriteToSharedMemory(shm, 0).Succeeded);
                var written = new VCNcuShmHeader(3, "NCU2") { SharedMemorySize = (int)shm.ByteSize };
                Assert.True(written.IsValid());
                var end = written.WriteToSharedMemory(shm, 0);
                Assert.True(end.Succeeded);
                // The returned end offset equals the 64-byte header size.
                Assert.Equal(64UL, end.Value);

                var read = new VCNcuShmHeader();
                Assert.False(read.IsValid());
                var readEnd = read.ReadFromSharedMemory(shm);
                Assert.True(readEnd.Succeeded);
                Assert.Equal(64UL, readEnd.Value);
                Assert.True(read.IsValid());
                Assert.Equal(64, read.HeaderSize);
                Assert.Equal(32768, read.SharedMemorySize);
                Assert.Equal(3, read.HeaderVersion);
                // State comes back as 1 although the test never sets it.
                Assert.Equal(1, read.SharedMemoryState);
                Assert.Equal("NCU2", read.SharedMemoryName);
            }
        }

        [Fact]
        public void NcuHeaderNeedsSharedMemory()
        {
            var header = new VCNcuShmHeader(1, "x");
            // Writing and reading need a helper that exists and has an open block; a fresh,
            // unopened helper fails too.
            Assert.False(header.WriteToSharedMemory(null, 0).Succeeded);
            Assert.False(header.ReadFromSharedMemory(null).Succeeded);
            Assert.False(header.WriteToSharedMemory(new VCShmHelper(false), 0).Succeeded);
            // Version 0 or an empty name makes a header invalid.
            Assert.False(new VCNcuShmHeader(0, "x").IsValid());
            Assert.False(new VCNcuShmHeader(1, "").IsValid());
        }
    }
}
