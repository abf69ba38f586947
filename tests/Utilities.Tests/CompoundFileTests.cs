/*
 * Drives the compound file helpers end to end on real files in a temporary folder. Most tests
 * write storages and streams, commit and close, then reopen the file and read back what reached
 * disk. They also check that writes fail when the file is reopened with the second argument true.
 * Other tests cover deletion and shrinking, overwriting on create, refusals of bad files, taken or
 * too-long names and null data, and helpers used after close or built over null. Calls report
 * through Succeeded and Value or through a bool, so failures are asserted as false.
 */
using System;
using System.IO;
using Siemens.VirtualCommisioning.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class CompoundFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; the GUID in
        /// N format is 32 hex digits without hyphens.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public void WriteCommitReopenAndRead()
        {
            // The sub folder does not exist yet, so this test also expects CreateCompoundFile to
            // create the missing folders.
            string path = Path.Combine(_dir, "sub", "project.cfb");
            using (var file = new VCCompoundFileHelper())
            {
                Assert.True(file.CreateCompoundFile(path, false));
                var root = file.OpenRootStorage().Value;
                var axes = root.AddStorage("Axes").Value;
                Assert.True(axes.AddStream("X").Value.SetData(new byte[] { 9, 9, 9, 9 }));
                // The second, shorter write replaces the whole content, so after reopening the
                // stream reads 1, 2, 3 with no trailing 9 left from the first write.
                Assert.True(axes.GetStream("X").Value.SetData(new byte[] { 1, 2, 3 }));
                // On an existing storage this opens it, shown by finding X inside; on Spindles
                // below it creates a new one.
                var opened = root.OpenOrCreateStorageForWriting("Axes");
                Assert.True(opened.Succeeded);
                Assert.True(opened.Value.GetStream("X").Succeeded);
                var created = root.OpenOrCreateStorageForWriting("Spindles");
                Assert.True(created.Value.AddStream("S1").Value.SetData(new byte[0]));
                Assert.True(file.Commit(false));
                Assert.True(file.Close());
                Assert.False(file.Close());
            }

            using (var file = new VCCompoundFileHelper())
            {
                Assert.True(file.OpenCompoundFile(path, true));
                var root = file.OpenRootStorage().Value;
                Assert.Equal(new byte[] { 1, 2, 3 }, root.GetStorage("Axes").Value.GetStream("X").Value.GetData().Value);
                Assert.Equal(new byte[0], root.GetStorage("Spindles").Value.GetStream("S1").Value.GetData().Value);
                // After opening with true, adding, writing and committing are all expected to
                // fail, while the reads above succeed.
                Assert.False(root.AddStorage("New").Succeeded);
                Assert.False(root.GetStorage("Axes").Value.GetStream("X").Value.SetData(new byte[] { 4 }));
                Assert.False(file.Commit(false));
            }
        }

        [Fact]
        public void HelpersKeptWhileOthersAreAddedStayUsable()
        {
            string path = Path.Combine(_dir, "order.cfb");
            using (var file = new VCCompoundFileHelper())
            {
                Assert.True(file.CreateCompoundFile(path, false));
                var root = file.OpenRootStorage().Value;
                // A and B stay held while later siblings are added and are written in reverse
                // order; the reopened file must still hold each stream's byte.
                var a = root.AddStorage("A").Value;
                var b = root.AddStorage("B").Value;
                Assert.True(b.AddStream("b").Value.SetData(new byte[] { 2 }));
                Assert.True(a.AddStream("a").Value.SetData(new byte[] { 1 }));
                // All three streams are created before any is written; the loop then writes i into
                // each, giving x 0, y 1 and z 2 as read back below.
                var streams = new[] { root.AddStream("x").Value, root.AddStream("y").Value, root.AddStream("z").Value };
                for (int i = 0; i < streams.Length; i++)
                    Assert.True(streams[i].SetData(new byte[] { (byte)i }));
                var s = root.AddStorage("S").Value;
                // L is nested in S and written after S gains two more entries, which checks the
                // same behaviour one level deeper.
                var l = s.AddStorage("L").Value;
                Assert.True(s.AddStream("s1").Value.SetData(new byte[] { 11 }));
                Assert.True(s.AddStream("s2").Value.SetData(new byte[] { 12 }));
                Assert.True(l.AddStream("l").Value.SetData(new byte[] { 13 }));
                Assert.True(file.Commit(false));
                Assert.True(file.Close());
            }

            using (var file = new VCCompoundFileHelper())
            {
                Assert.True(file.OpenCompoundFile(path, true));
                var root = file.OpenRootStorage().Value;
                Assert.Equal(new byte[] { 1 }, root.GetStorage("A").Value.GetStream("a").Value.GetData().Value);
                Assert.Equal(new byte[] { 2 }, root.GetStorage("B").Value.GetStream("b").Value.GetData().Value);
                Assert.Equal(new byte[] { 0 }, root.GetStream("x").Value.GetData().Value);
                Assert.Equal(new byte[] { 1 }, root.GetStream("y").Value.GetData().Value);
                Assert.Equal(new byte[] { 2 }, root.GetStream("z").Value.GetData().Value);
                var s = root.GetStorage("S").Value;
                Assert.Equal(new byte[] { 11 }, s.GetStream("s1").Value.GetData().Value);
                Assert.Equal(new byte[] { 12 }, s.GetStream("s2").Value.GetData().Value);
                Assert.Equal(new byte[] { 13 }, s.GetStorage("L").Value.GetStream("l").Value.GetData().Value);
            }
        }

        [Fact]
        public void DeleteAndShrink()
        {
            string path = Path.Combine(_dir, "big.cfb");
            using (var file = new VCCompoundFileHelper())
            {
                Assert.True(file.CreateCompoundFile(path, false));
                var root = file.OpenRootStorage().Value;
                // 200000 zero bytes make the file large enough that, after Big is deleted,
                // ShrinkCompoundFile is expected to make it smaller.
                Assert.True(root.AddStream("Big").Value.SetData(new byte[200000]));
                Assert.True(root.AddStream("Small").Value.SetData(new byte[] { 7 }));
                Assert.True(file.Commit(true));
                Assert.True(root.Delete("Big"));
                // Big is already gone, so a second delete of the same name fails.
                Assert.False(root.Delete("Big"));
                Assert.True(file.Commit(true));
                Assert.True(file.Close());
            }

            long before = new FileInfo(path).Length;
            using (var file = new VCCompoundFileHelper())
            {
                Assert.True(file.ShrinkCompoundFile(path));
                Assert.True(new FileInfo(path).Length < before);
                Assert.True(file.OpenCompoundFile(path, true));
                var root = file.OpenRootStorage().Value;
                Assert.False(root.GetStream("Big").Succeeded);
                Assert.Equal(new byte[] { 7 }, root.GetStream("Small").Value.GetData().Value);
                // Shrinking a file that does not exist reports false.
                Assert.False(file.ShrinkCompoundFile(Path.Combine(_dir, "missing.cfb")));
            }
        }

        [Fact]
        public void CreateRefusesAnExistingFileUnlessOverwriting()
        {
            string path = Path.Combine(_dir, "a.cfb");
            using (var file = new VCCompoundFileHelper())
            {
                Assert.True(file.CreateCompoundFile(path, false));
                // The result is not checked; the later GetStorage on Old shows whether the
                // overwrite dropped it.
                file.OpenRootStorage().Value.AddStorage("Old");
                Assert.True(file.Commit(false));
                Assert.True(file.Close());
                // The file now exists, so creating it without overwrite is refused; with overwrite
                // it starts empty and Old is lost.
                Assert.False(file.CreateCompoundFile(path, false));
                Assert.True(file.CreateCompoundFile(path, true));
                Assert.False(file.OpenRootStorage().Value.GetStorage("Old").Succeeded);
            }
        }

        [Fact]
        public void OpenAndNameRefusals()
        {
            Directory.CreateDirectory(_dir);
            string text = Path.Combine(_dir, "text.cfb");
            // 1024 x characters are not a compound file header and an empty file has no header at
            // all, so both opens fail, as does the missing path.
            File.WriteAllText(text, new string('x', 1024));
            string empty = Path.Combine(_dir, "empty.cfb");
            File.WriteAllText(empty, "");
            using (var file = new VCCompoundFileHelper())
            {
                Assert.False(file.OpenCompoundFile(text, false));
                Assert.False(file.OpenCompoundFile(empty, true));
                Assert.False(file.OpenCompoundFile(Path.Combine(_dir, "missing.cfb"), false));
                Assert.False(file.OpenRootStorage().Succeeded);
                Assert.False(file.Commit(false));

                Assert.True(file.CreateCompoundFile(Path.Combine(_dir, "b.cfb"), false));
                var root = file.OpenRootStorage().Value;
                Assert.True(root.AddStorage("S").Succeeded);
                Assert.False(root.AddStorage("S").Succeeded);
                // S is taken by a storage, so a stream of the same name in the same parent is
                // refused as well.
                Assert.False(root.AddStream("S").Succeeded);
                Assert.False(root.GetStorage("T").Succeeded);
                Assert.False(root.GetStream("T").Succeeded);
                // Compound file entry names hold at most 31 characters, so a 32-character name is
                // refused both when adding and when looking up.
                string longName = new string('n', 32);
                Assert.False(root.AddStorage(longName).Succeeded);
                Assert.False(root.AddStream(longName).Succeeded);
                Assert.False(root.GetStorage(longName).Succeeded);
                Assert.False(root.GetStream(longName).Succeeded);
                var stream = root.AddStream("D").Value;
                // A null array fails without spoiling the stream, since the next one-byte write
                // succeeds.
                Assert.False(stream.SetData(null));
                Assert.True(stream.SetData(new byte[] { 1 }));
                Assert.True(file.Close());
                // Helpers obtained before Close still exist, but their calls now fail.
                Assert.False(stream.GetData().Succeeded);
                Assert.False(root.GetStorage("S").Succeeded);
            }

            Assert.False(new VCCFStorageHelper(null).AddStorage("S").Succeeded);
            Assert.False(new VCCFStreamHelper(null).GetData().Succeeded);
        }
    }
}
