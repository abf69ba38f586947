/*
 * Covers several plug-in operations: loading a plug-in assembly and calling into it by reflection,
 * checking module types, finding and importing its MEF exports, and turning a delegate into a
 * native callback address. The plug-in is the assembly that defines IPlugin, found from that type.
 * A provider must load its assembly successfully before it can create instances or call static
 * functions. Every failure shows up as false or an unsuccessful result.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.InteropServices;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using TestPlugin;
using Xunit;

namespace Utilities.Tests
{
    public class PluginTests
    {
        private static readonly string PluginPath = typeof(IPlugin).Assembly.Location;

        [Fact]
        public void CallsIntoAPluginAssembly()
        {
            var provider = new VCAssemblyProvider(PluginPath);
            Assert.True(provider.LoadAssembly());
            object version;
            // Static functions are found by full type name and method name, and the return value
            // comes back as an object.
            Assert.True(provider.CallStaticFunction("TestPlugin.Calculator", "Version", out version));
            Assert.Equal("1.0", version);

            object calculator;
            Assert.True(provider.CreateInstance("TestPlugin.Calculator", out calculator));
            object answer;
            Assert.True(provider.CallObjFunction(calculator, "Answer", out answer));
            Assert.Equal(42, answer);

            IVCFunctionParameters parameters = new VCFunctionParameters();
            parameters.AddParameter(2);
            parameters.AddParameter(3);
            object sum;
            // Arguments are passed in the order they were added, so Add receives 2 and 3.
            Assert.True(provider.CallObjFunction(calculator, "Add", ref parameters, out sum));
            Assert.Equal(5, sum);

            parameters.Clear();
            Assert.True(parameters.AddRefParameter(21));
            object none;
            Assert.True(provider.CallObjFunction(calculator, "Double", ref parameters, out none));
            // A ref argument is written back into the parameter list after the call: Double turns
            // 21 into 42 in Parameters[0].
            Assert.Equal(42, parameters.Parameters[0]);
        }

        [Fact]
        public void PluginCallRefusals()
        {
            object result;
            var unloaded = new VCAssemblyProvider(PluginPath);
            // Without LoadAssembly no type can be resolved, so both calls fail.
            Assert.False(unloaded.CreateInstance("TestPlugin.Calculator", out result));
            Assert.False(unloaded.CallStaticFunction("TestPlugin.Calculator", "Version", out result));
            Assert.False(new VCAssemblyProvider("").LoadAssembly());
            // Empty, relative and missing paths are all refused by LoadAssembly.
            Assert.False(new VCAssemblyProvider("relative.dll").LoadAssembly());
            Assert.False(new VCAssemblyProvider("/no/such.dll").LoadAssembly());

            var provider = new VCAssemblyProvider(PluginPath);
            Assert.True(provider.LoadAssembly());
            Assert.False(provider.CreateInstance("TestPlugin.Unknown", out result));
            Assert.False(provider.CallStaticFunction("TestPlugin.Unknown", "Version", out result));
            Assert.False(provider.CallStaticFunction("TestPlugin.Calculator", "Unknown", out result));
            // Answer is an instance method, so calling it as a static function fails.
            Assert.False(provider.CallStaticFunction("TestPlugin.Calculator", "Answer", out result));
            Assert.False(provider.CallObjFunction(null, "Answer", out result));

            object calculator;
            Assert.True(provider.CreateInstance("TestPlugin.Calculator", out calculator));
            IVCFunctionParameters parameters = new VCFunctionParameters();
            // Add is tried with no arguments, with one, and with Parameters assigned directly as 1
            // and 2. The test expects all three calls to fail.
            Assert.False(provider.CallObjFunction(calculator, "Add", ref parameters, out result));
            // A null argument is refused and not added.
            Assert.False(parameters.AddParameter(null));
            parameters.AddParameter(1);
            Assert.False(provider.CallObjFunction(calculator, "Add", ref parameters, out result));
            parameters.Parameters = new object[] { 1, 2 };
            Assert.False(provider.CallObjFunction(calculator, "Add", ref parameters, out result));
        }

        [Fact]
        public void ModuleTypes()
        {
            var managed = VCModuleHelper.GetModuleType(PluginPath);
            Assert.True(managed.Succeeded);
            Assert.Equal(VCModuleTypeEnum.Managed, managed.Value);
            // A native executable on the system is the non-managed case. A missing or empty path
            // gives an unsuccessful result.
            var native = VCModuleHelper.GetModuleType("/usr/bin/sleep");
            Assert.True(native.Succeeded);
            Assert.Equal(VCModuleTypeEnum.Native, native.Value);
            Assert.False(VCModuleHelper.GetModuleType("/no/such.dll").Succeeded);
            Assert.False(VCModuleHelper.GetModuleType("").Succeeded);
        }

        /// <summary>
        /// Imports the plug-in both directly and lazily, so LoadModuleWithMEF must satisfy both
        /// kinds of import.
        /// </summary>
        private class Host
        {
            [Import]
            public IPlugin Plugin { get; set; }

            [Import]
            public Lazy<IPlugin> LazyPlugin { get; set; }
        }

        [Fact]
        public void ModuleExportsAndLoadsWithMef()
        {
            Assert.True(VCModuleHelper.CheckModuleExportsInterface(PluginPath, typeof(IPlugin)));
            Assert.False(VCModuleHelper.CheckModuleExportsInterface(PluginPath, typeof(IDisposable)));
            // The test assembly has no IPlugin export, so it is refused just like a missing file
            // or a null interface type.
            Assert.False(VCModuleHelper.CheckModuleExportsInterface(typeof(PluginTests).Assembly.Location, typeof(IPlugin)));
            Assert.False(VCModuleHelper.CheckModuleExportsInterface("/no/such/dir/a.dll", typeof(IPlugin)));
            Assert.False(VCModuleHelper.CheckModuleExportsInterface(PluginPath, null));

            var host = new Host();
            Assert.True(VCModuleHelper.LoadModuleWithMEF(PluginPath, host));
            Assert.Equal("plug-in", host.Plugin.Name);
            Assert.Equal("plug-in", host.LazyPlugin.Value.Name);
            // Loading fails when the module has no matching export or the host is null.
            Assert.False(VCModuleHelper.LoadModuleWithMEF(typeof(PluginTests).Assembly.Location, new Host()));
            Assert.False(VCModuleHelper.LoadModuleWithMEF(PluginPath, null));
        }

        private delegate int Twice(int value);

        [Fact]
        public void CallbackAddressCallsTheDelegate()
        {
            Twice twice = v => 2 * v;
            var helper = new VCCallbackHelper(twice);
            IntPtr address = helper.GetCallbackAdress();
            Assert.NotEqual(IntPtr.Zero, address);
            // Turning the address back into a delegate and calling it must reach the managed
            // lambda: 21 doubled gives 42.
            var native = Marshal.GetDelegateForFunctionPointer<Twice>(address);
            Assert.Equal(42, native(21));
        }
    }
}
