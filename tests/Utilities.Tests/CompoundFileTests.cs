using System;
using System.IO;
using Siemens.VirtualCommisioning.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class CompoundFileTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public void WriteCommitReopenAndRead()
        {
            string path = Path.Combine(_dir, "sub", "project.cfb");
            using (var file = new VCCompoundFileHelper())
            {
                Assert.True(file.CreateCompoundFile(path, false));
                var root = file.OpenRootStorage().Value;
                var axes = root.AddStorage("Axes").Value;
                Assert.True(axes.AddStream("X").Value.SetData(new byte[] { 9, 9, 9, 9 }));
                Assert.True(axes.GetStream("X").Value.SetData(new byte[] { 1, 2, 3 }));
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
                Assert.False(root.AddStorage("New").Succeeded);
                Assert.False(root.GetStorage("Axes").Value.GetStream("X").Value.SetData(new byte[] { 4 }));
                Assert.False(file.Commit(false));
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
                Assert.True(root.AddStream("Big").Value.SetData(new byte[200000]));
                Assert.True(root.AddStream("Small").Value.SetData(new byte[] { 7 }));
                Assert.True(file.Commit(true));
                Assert.True(root.Delete("Big"));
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
                file.OpenRootStorage().Value.AddStorage("Old");
                Assert.True(file.Commit(false));
                Assert.True(file.Close());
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
                Assert.False(root.AddStream("S").Succeeded);
                Assert.False(root.GetStorage("T").Succeeded);
                Assert.False(root.GetStream("T").Succeeded);
                var stream = root.AddStream("D").Value;
                Assert.False(stream.SetData(null));
                Assert.True(stream.SetData(new byte[] { 1 }));
                Assert.True(file.Close());
                Assert.False(stream.GetData().Succeeded);
                Assert.False(root.GetStorage("S").Succeeded);
            }

            Assert.False(new VCCFStorageHelper(null).AddStorage("S").Succeeded);
            Assert.False(new VCCFStreamHelper(null).GetData().Succeeded);
        }
    }
}
