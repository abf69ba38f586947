/*
 * Checks the synchronization helpers: VCCookieHandler's issuing and reuse of numbers,
 * VCAccessGuard as a single-holder lock, VCSemaphore sharing one count across objects opened under
 * the same name, VCMultipleSemaphoreHandler waiting on several handles, and
 * VCEventWaitHandleHelper on a named event. Named objects use GUID-based names so tests never
 * share kernel objects.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Siemens.VirtualCommisioning.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class SynchronizationTests
    {
        private static string UniqueName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void CookiesAreHandedOutAndReused()
        {
            var cookies = new VCCookieHandler(10);
            // Cookies start at the constructor value and count up: 10, then 11.
            Assert.Equal(10u, cookies.FreeCookie);
            Assert.Equal(11u, cookies.FreeCookie);
            Assert.True(cookies.ReleaseCookie(10));
            // Releasing a number never handed out, here 5, is refused.
            Assert.False(cookies.ReleaseCookie(5));
            // A released cookie is reused before any new number, so 10 returns and then counting
            // resumes at 12.
            Assert.Equal(10u, cookies.FreeCookie);
            Assert.Equal(12u, cookies.FreeCookie);
        }

        [Fact]
        public void CookiesNotHandedOutAreRefusedAndResetRestarts()
        {
            var cookies = new VCCookieHandler();
            // The default start is 0; 0 can't be released before it has been issued.
            Assert.False(cookies.ReleaseCookie(0));
            Assert.Equal(0u, cookies.FreeCookie);
            // After 0 is issued, 1 is still refused because only 0 is out.
            Assert.False(cookies.ReleaseCookie(1));
            Assert.True(cookies.ReleaseCookie(0));
            // Reset forgets issued cookies and restarts numbering at 0.
            cookies.Reset();
            Assert.False(cookies.ReleaseCookie(0));
            Assert.Equal(0u, cookies.FreeCookie);
            Assert.Equal(1u, cookies.FreeCookie);
        }

        [Fact]
        public void AccessGuardHasOneHolder()
        {
            using (var guard = new VCAccessGuard())
            {
                Assert.True(guard.RequestAccessSemaphor());
                // The second request blocks on another thread; not finishing within 100 ms shows
                // the guard has one holder.
                var second = Task.Run(() => guard.RequestAccessSemaphor());
                Assert.False(second.Wait(100));
                Assert.True(guard.ReleaseAccessSemaphor());
                // The test thread releases the hold the task took, so release is not tied to the
                // acquiring thread.
                Assert.True(second.Wait(5000));
                Assert.True(guard.ReleaseAccessSemaphor());
                // With no holder left, a further release fails.
                Assert.False(guard.ReleaseAccessSemaphor());
            }
        }

        [Fact]
        public void AccessGuardRefusesAfterDispose()
        {
            var guard = new VCAccessGuard();
            guard.Dispose();
            // After Dispose both calls report failure instead of throwing.
            Assert.False(guard.RequestAccessSemaphor());
            Assert.False(guard.ReleaseAccessSemaphor());
        }

        [Fact]
        public void NamedSemaphoreSharesItsCount()
        {
            string name = UniqueName("sem");
            using (var first = new VCSemaphore(name))
            using (var second = new VCSemaphore(name))
            {
                // No wait handle exists until Create runs.
                Assert.Null(first.GetWaitHandle());
                bool createdNew;
                Assert.True(first.Create(1, 1, out createdNew));
                Assert.True(createdNew);
                // The second object opens the existing semaphore, so createdNew is false and both
                // share one count.
                Assert.True(second.Create(1, 1, out createdNew));
                Assert.False(createdNew);
                Assert.NotNull(second.GetWaitHandle());

                Assert.True(first.TryLock());
                // The first object took the only slot, so the second can neither take it at once
                // nor within 50 ms.
                Assert.False(second.TryLock());
                Assert.False(second.Lock(50));
                Assert.True(first.Release());
                Assert.True(second.Lock(1000));
                Assert.True(second.Release());
                // The count is back at its maximum of 1, so a further release is refused.
                Assert.False(first.Release());
                Assert.Equal(name, first.GetName());
            }
        }

        [Fact]
        public void SemaphoreRefusals()
        {
            var unnamed = new VCSemaphore("");
            // An empty name makes every operation fail.
            Assert.False(unnamed.Create(1, 1));
            Assert.False(unnamed.TryLock());
            Assert.False(unnamed.Release());

            using (var semaphore = new VCSemaphore(UniqueName("sem")))
            {
                // An initial count of 2 above a maximum of 1 is refused.
                Assert.False(semaphore.Create(2, 1));
                Assert.True(semaphore.Create(1, 1));
                // A zero and a negative timeout are both refused even with a free slot.
                Assert.False(semaphore.Lock(0));
                Assert.False(semaphore.Lock(-2));
                // Disposing here and again at the end of the using block is tolerated; afterwards
                // the handle is null and Lock fails.
                semaphore.Dispose();
                Assert.Null(semaphore.GetWaitHandle());
                Assert.False(semaphore.Lock(10));
            }
        }

        [Fact]
        public void WaitForAnyHandle()
        {
            using (var first = new ManualResetEvent(false))
            using (var second = new ManualResetEvent(true))
            {
                var handler = new VCMultipleSemaphoreHandler(new WaitHandle[] { first, second });
                Assert.True(handler.HasHandlesToWaitFor());
                var result = handler.WaitAny();
                Assert.True(result.Succeeded);
                // Only the second event is set, so WaitAny returns its index, 1.
                Assert.Equal(1, result.Value);
            }
        }

        [Fact]
        public void NoHandlesToWaitFor()
        {
            // A null or empty handle array counts as nothing to wait for, and WaitAny then fails.
            Assert.False(new VCMultipleSemaphoreHandler(null).HasHandlesToWaitFor());
            Assert.False(new VCMultipleSemaphoreHandler(new WaitHandle[0]).HasHandlesToWaitFor());
            Assert.False(new VCMultipleSemaphoreHandler(null).WaitAny().Succeeded);
            Assert.False(new VCMultipleSemaphoreHandler(new WaitHandle[0]).WaitAny().Succeeded);
        }

        [Fact]
        public void NamedEventIsSignalledByName()
        {
            string name = UniqueName("evt");
            using (var helper = new VCEventWaitHandleHelper())
            {
                Assert.True(helper.CreateEventWaitHandle(false, EventResetMode.ManualReset, name));
                Assert.False(helper.WaitOne(10));
                // A separate EventWaitHandle opened by the same name sets the event, which the
                // helper then sees.
                using (var other = new EventWaitHandle(false, EventResetMode.ManualReset, name))
                {
                    other.Set();
                }
                Assert.True(helper.WaitOne(1000));
                // A timeout of -2 is refused although the manual-reset event is still set.
                Assert.False(helper.WaitOne(-2));
            }
        }

        [Fact]
        public void NamedEventTakesInitialStateAndMode()
        {
            using (var helper = new VCEventWaitHandleHelper())
            {
                Assert.True(helper.CreateEventWaitHandle(true, EventResetMode.AutoReset, UniqueName("evt")));
                // Created set in auto-reset mode: the first zero-timeout wait consumes the signal,
                // so the second fails.
                Assert.True(helper.WaitOne(0));
                Assert.False(helper.WaitOne(0));
            }
        }
    }
}
