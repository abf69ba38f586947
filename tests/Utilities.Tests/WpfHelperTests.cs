/*
 * Tests the WPF helpers: VCWaitHelper waiting while the current thread's dispatcher keeps running
 * queued work, ActionCommand passing calls to its delegates, and VCPropertyChangedSource raising
 * PropertyChanged with the given name.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Siemens.VirtualCommisioning.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class WpfHelperTests
    {
        [Fact]
        public void WaitsWhileTheDispatcherPumps()
        {
            bool done = false;
            // The action is queued on this same thread's dispatcher, so done can only become true
            // if WaitForCondition pumps it while waiting.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => done = true));
            Assert.True(new VCWaitHelper().WaitForCondition(() => done));
            Assert.True(new VCWaitHelper().Sleep(10));
        }

        [Fact]
        public void WaitHelperRefusals()
        {
            // A null condition and a negative sleep time are refused.
            Assert.False(new VCWaitHelper().WaitForCondition(null));
            Assert.False(new VCWaitHelper().Sleep(-1));
        }

        [Fact]
        public void ActionCommandForwardsToItsDelegates()
        {
            object executed = null;
            var command = new ActionCommand(p => executed = p, p => (int)p > 0);
            command.Execute(5);
            Assert.Equal(5, executed);
            Assert.True(command.CanExecute(1));
            Assert.False(command.CanExecute(0));
            // Without a predicate, CanExecute is always true.
            Assert.True(new ActionCommand(p => { }, null).CanExecute(null));
            // A null execute delegate throws at construction.
            Assert.Throws<ArgumentNullException>(() => new ActionCommand(null, null));
        }

        private class ViewModel : VCPropertyChangedSource
        {
            /// <summary>
            /// Exposes the protected ChangedProperty so tests can raise the event.
            /// </summary>
            public void Touch(string name)
            {
                ChangedProperty(name);
            }
        }

        [Fact]
        public void PropertyChangedCarriesTheName()
        {
            var model = new ViewModel();
            // Raising before anyone subscribes must not throw, and that name never reaches the
            // later handler.
            model.Touch("Ignored");
            string changed = null;
            model.PropertyChanged += (s, e) => changed = e.PropertyName;
            model.Touch("Speed");
            Assert.Equal("Speed", changed);
        }
    }
}
