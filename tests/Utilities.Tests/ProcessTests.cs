/*
 * Starts real sleep processes and checks that the process helpers can find, describe, compare,
 * stop and wait for them. It also checks that they refuse missing programs and unused pids.
 * FindSleep polls the process list, so a test acts only once the new process shows the sleep
 * executable. Each test ends its own processes by termination, closing or Kill, and then confirms
 * the exit with a wait call.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Xunit;

namespace Utilities.Tests
{
    public class ProcessTests
    {
        /// <summary>
        /// Full path of the started program. It is matched against Filename to tell the started
        /// process from its parent.
        /// </summary>
        private const string Sleep = "/usr/bin/sleep";

        /// <summary>
        /// A started process shows its parent's executable in /proc until it has replaced it, so
        /// this waits for that before the tests read the process.
        /// </summary>
        private static int FindSleep(Func<int, bool> isWanted)
        {
            // Up to 250 attempts 20 ms apart, about five seconds in all. The pause runs only after
            // an attempt that found nothing.
            for (int attempt = 0; attempt < 250; attempt++, Thread.Sleep(20))
            {
                var found = new VCProcess().GetProcessesByName("sleep");
                foreach (var candidate in found.Value)
                {
                    // Every candidate is disposed whether or not it matches, including the one
                    // whose id is returned.
                    using (candidate)
                    {
                        if (isWanted(candidate.Id) && candidate.Filename == Sleep)
                            return candidate.Id;
                    }
                }
            }
            // 0 means no matching process appeared in time, and the caller's assertion then fails.
            return 0;
        }

        [Fact]
        public void StartFindAndTerminate()
        {
            var control = new VCProcCtrl();
            var started = control.StartProcessAndGetProcessId(Sleep, "30");
            Assert.True(started.Succeeded);
            int pid = FindSleep(id => id == started.Value);
            Assert.Equal(started.Value, pid);

            var info = VCProcInfo.ReadProcessInformation(pid, 2000);
            Assert.True(info.Succeeded);
            Assert.Equal(pid, info.Value.PID);
            Assert.Equal(Sleep, info.Value.FileName);
            Assert.Equal("sleep", info.Value.ModuleName);
            // The active-process form keeps the pid and full file name that the info holds.
            IVCActiveProcess active = info.Value.ToActiveProcess();
            Assert.Equal(pid, active.Pid);
            Assert.Equal(Sleep, active.FileName);

            Assert.True(control.IsActiveProcess(info.Value));
            // The check by names is true when module and file name match the running process.
            // Changing only the file name gives false.
            Assert.True(control.IsActiveProcess("sleep", Sleep, "sleep").Value);
            Assert.False(control.IsActiveProcess("sleep", "/bin/other", "sleep").Value);
            // A VCProcInfo with a different module name is not active, even though its pid and
            // file name match.
            Assert.False(control.IsActiveProcess(new VCProcInfo(pid, "other", Sleep)));

            Assert.True(control.TerminateProcess(info.Value));
            // After termination the wait returns true, the process no longer counts as active, and
            // a second terminate by pid fails.
            Assert.True(control.WaitForClose(pid, 5000));
            Assert.False(control.IsActiveProcess(info.Value));
            Assert.False(control.TerminateProcess(pid));
        }

        [Fact]
        public void StartThenCloseMainWindowAndWait()
        {
            var control = new VCProcCtrl();
            // Ids of sleep processes already running are taken first, so FindSleep picks only the
            // one this test starts.
            var running = Process.GetProcessesByName("sleep").Select(p => p.Id).ToList();
            Assert.True(control.StartProcess(Sleep, "30"));
            int pid = FindSleep(id => !running.Contains(id));
            Assert.NotEqual(0, pid);

            Assert.False(control.WaitForClose(pid, 50));
            // The call returns true for the running sleep, and the process then ends within the
            // wait. Once it has gone, the same call fails.
            Assert.True(control.CloseProcessMainWindow(pid));
            Assert.True(control.WaitForClose(pid, 5000));
            Assert.False(control.CloseProcessMainWindow(pid));
        }

        [Fact]
        public void ProcessWrapperLooksUpStartsAndKills()
        {
            var factory = new VCProcess();
            using (var current = factory.GetCurrentProcess())
            {
                Assert.Equal(Process.GetCurrentProcess().Id, current.Id);
                using (var byId = factory.GetProcessById(current.Id).Value)
                {
                    Assert.Equal(Path.GetFileName(byId.Filename), byId.GetMainModuleModuleName().Value);
                    Assert.True(File.Exists(byId.GetMainModuleFileName().Value));
                }
            }

            // Starts without shell execute in /tmp, and the wrapper must report that working
            // directory back.
            var started = factory.Start(new ProcessStartInfo(Sleep, "30") { UseShellExecute = false, WorkingDirectory = "/tmp" });
            Assert.True(started.Succeeded);
            using (var sleep = started.Value)
            {
                Assert.Equal(sleep.Id, FindSleep(id => id == sleep.Id));
                Assert.Equal("/tmp", sleep.WorkingDirectory);
                Assert.Equal("sleep", sleep.GetMainModuleModuleName().Value);
                // A 10 ms wait on a 30-second sleep times out with false. After Kill, the wait
                // succeeds.
                Assert.False(sleep.WaitForExit(10).Value);
                Assert.True(sleep.Kill());
                Assert.True(sleep.WaitForExit(5000).Value);
            }

            Assert.False(factory.GetProcessById(-1).Succeeded);
            Assert.False(factory.GetMainModuleFileName().Succeeded);
            Assert.False(factory.Kill());
            Assert.False(factory.WaitForExit(1).Succeeded);
            Assert.False(factory.CloseMainWindow().Succeeded);
            // A VCProcess made by its constructor holds no process, so every per-process call
            // fails and Id is 0.
            Assert.Equal(0, factory.Id);
        }

        [Fact]
        public void ProcessControlRefusals()
        {
            var control = new VCProcCtrl();
            Assert.False(control.StartProcess("/no/such/program", ""));
            Assert.False(control.StartProcessAndGetProcessId("/no/such/program", "").Succeeded);
            Assert.False(control.StartProcessAndGetProcessId("", "").Succeeded);
            Assert.False(control.IsActiveProcess(null));
            Assert.False(control.IsActiveProcess(new VCProcInfo()));
            // An unknown name is still a successful lookup, not an error.
            Assert.True(control.IsActiveProcess("no-such-process", Sleep, "sleep").Succeeded);
            // A pid with no process counts as already closed, so this wait succeeds while
            // terminate and close fail.
            Assert.True(control.WaitForClose(int.MaxValue, 10));
            Assert.False(control.TerminateProcess(int.MaxValue));
            Assert.False(control.CloseProcessMainWindow(int.MaxValue));
            // Pid 0 and an unused pid both give no information, whatever the wait.
            Assert.False(VCProcInfo.ReadProcessInformation(0, 0).Succeeded);
            Assert.False(VCProcInfo.ReadProcessInformation(int.MaxValue, 250).Succeeded);
            Assert.False(VCProcInfo.ReadProcessInformation(int.MaxValue, 0).Succeeded);
        }
    }
}
