/*
 * Checks the registry helper against a freshly created key, and the shell helper against real
 * shell commands, including the results for failing input. The key name carries a random suffix
 * and is deleted in finally, so runs neither share nor leave state.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Siemens.VirtualCommisioning.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class RegistryAndShellTests
    {
        [Fact]
        public void RegistryValueAndSubkeysAreRead()
        {
            string keyPath = @"SOFTWARE\UtilitiesTests" + Guid.NewGuid().ToString("N");
            using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                key.SetValue("InstallationPath", "/opt/sim");
                // Disposed at once, because only its existence as a subkey matters.
                key.CreateSubKey("Channel1").Dispose();
            }
            try
            {
                var helper = new VCRegistryHelper();
                var value = helper.ReadLocalMachineSubKeyString(keyPath, "InstallationPath");
                Assert.True(value.Succeeded);
                Assert.Equal("/opt/sim", value.Value);
                // A value that is missing under an existing key reads as an empty string.
                Assert.Equal("", helper.ReadLocalMachineSubKeyString(keyPath, "Missing").Value);
                var names = helper.GetSubKeyNames(keyPath);
                Assert.True(names.Succeeded);
                // Names are lowercased before the comparison, so the case the helper returns does
                // not matter.
                Assert.Equal(new[] { "channel1" }, Array.ConvertAll(names.Value, n => n.ToLowerInvariant()));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyPath);
            }
        }

        [Fact]
        public void RegistryRefusals()
        {
            var helper = new VCRegistryHelper();
            Assert.False(helper.ReadLocalMachineSubKeyString("", "a").Succeeded);
            Assert.False(helper.ReadLocalMachineSubKeyString(@"SOFTWARE\X", null).Succeeded);
            Assert.False(helper.GetSubKeyNames(null).Succeeded);
            // A key that does not exist fails here, just as a blank path or a null value name does
            // above.
            Assert.False(helper.ReadLocalMachineSubKeyString(@"SOFTWARE\NoSuchKey" + Guid.NewGuid().ToString("N"), "a").Succeeded);
            Assert.False(helper.GetSubKeyNames(@"SOFTWARE\NoSuchKey" + Guid.NewGuid().ToString("N")).Succeeded);
        }

        [Fact]
        public void ShellCommandGivesOutputThenErrors()
        {
            var helper = new VCCommandHelper();
            var result = helper.ExecuteShellCommand("echo err >&2; echo out; exit 3");
            // A non-zero exit code still counts as success. The value holds standard output first,
            // then standard error.
            Assert.True(result.Succeeded);
            Assert.Equal("out\nerr\n", result.Value);

            var flood = helper.ExecuteShellCommand("printf %0100000d 0 >&2; echo out");
            Assert.True(flood.Succeeded);
            // 100000 zero characters on standard error plus "out\n" make 100004, so large error
            // output is returned in full after the normal output.
            Assert.Equal(100004, flood.Value.Length);
            Assert.StartsWith("out\n000", flood.Value);

            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "my dir");
            Directory.CreateDirectory(dir);
            try
            {
                // The command quotes a path containing a space, and the file must land inside that
                // folder.
                Assert.True(helper.ExecuteShellCommand("echo spaced > \"" + dir + "/out.txt\"").Succeeded);
                Assert.Equal("spaced\n", File.ReadAllText(Path.Combine(dir, "out.txt")));
            }
            finally
            {
                // Deletes the GUID-named parent, which removes the spaced folder with it.
                Directory.Delete(Path.GetDirectoryName(dir), true);
            }
        }
    }
}
