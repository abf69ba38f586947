/*
 * Hosts WCF services on loopback ports and reaches them through VCChannelFactoryHelper. A
 * request-reply echo over HTTP checks that the three data contract types in DataTypes survive a
 * round trip. A duplex TCP service checks that its callback reaches the receiver object handed to
 * the helper. Each of these tests picks a free port, opens a ServiceHost at that address, opens
 * the channel through the helper, calls it and then closes the helper. A last test expects invalid
 * parameters to yield a null channel rather than an exception.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Xunit;

namespace Utilities.Tests
{
    /// <summary>
    /// Each operation returns its argument unchanged, so a value that comes back equal has been
    /// serialized and deserialized in both directions.
    /// </summary>
    [ServiceContract]
    public interface IEchoService
    {
        [OperationContract]
        VCErrorInfo EchoError(VCErrorInfo data);

        [OperationContract]
        VMxVCPInfo EchoInfo(VMxVCPInfo data);

        [OperationContract]
        VCResult<int> EchoResult(VCResult<int> data);
    }

    public class EchoService : IEchoService
    {
        public VCErrorInfo EchoError(VCErrorInfo data)
        {
            return data;
        }

        public VMxVCPInfo EchoInfo(VMxVCPInfo data)
        {
            return data;
        }

        public VCResult<int> EchoResult(VCResult<int> data)
        {
            return data;
        }
    }

    public interface INoticeCallback
    {
        [OperationContract(IsOneWay = true)]
        void Notice(string text);
    }

    [ServiceContract(CallbackContract = typeof(INoticeCallback))]
    public interface INoticeService
    {
        [OperationContract]
        void Subscribe(string name);
    }

    /// <summary>
    /// Reentrant concurrency lets Subscribe send on the callback channel while the client's
    /// Subscribe call is still in progress.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class NoticeService : INoticeService
    {
        public void Subscribe(string name)
        {
            OperationContext.Current.GetCallbackChannel<INoticeCallback>().Notice("hello " + name);
        }
    }

    /// <summary>
    /// With UseSynchronizationContext off, Notice is dispatched without a captured synchronization
    /// context, so it can run while the test thread waits in WaitOne.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class NoticeReceiver : INoticeCallback
    {
        /// <summary>
        /// Received is set only after Text is stored, so once WaitOne returns true the test can
        /// read Text.
        /// </summary>
        public readonly ManualResetEvent Received = new ManualResetEvent(false);
        public string Text;

        public void Notice(string text)
        {
            Text = text;
            Received.Set();
        }
    }

    public class ChannelTests
    {
        private static readonly Type[] DataTypes = { typeof(VCErrorInfo), typeof(VMxVCPInfo), typeof(VCResult<int>) };

        /// <summary>
        /// Port 0 lets the operating system choose a free port, and the listener is stopped at once
        /// so the service host can bind to it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void DataContractsCrossAPlainChannel()
        {
            string address = "http://127.0.0.1:" + FreePort() + "/echo";
            using (var host = new ServiceHost(typeof(EchoService)))
            {
                host.AddServiceEndpoint(typeof(IEchoService), new BasicHttpBinding(), address);
                host.Open();

                var helper = new VCChannelFactoryHelper<IEchoService>(address, new BasicHttpBinding(), DataTypes);
                IEchoService channel = helper.OpenChannelOrDispose();
                Assert.NotNull(channel);

                var error = channel.EchoError(new VCErrorInfo(VMxErrorCodes.OK, 17));
                Assert.Equal(17u, error.ErrorTicket);
                var info = channel.EchoInfo(new VMxVCPInfo("NCU1", "/sim", "840", "v2"));
                // Joining the four fields checks all of them in one assertion, including that none
                // were swapped.
                Assert.Equal("NCU1|/sim|840|v2", string.Join("|", info.Name, info.Path, info.Family, info.DisplayBackendVersion));
                var result = channel.EchoResult(new VCResult<int>(42, true));
                Assert.True(result.Succeeded);
                Assert.Equal(42, result.Value);

                ((IClientChannel)channel).Close();
                // The helper is expected to accept a second close and a dispose after closing
                // without throwing.
                helper.CloseConnectionOrAbort();
                helper.CloseConnectionOrAbort();
                helper.Dispose();
            }
        }

        [Fact]
        public void DuplexChannelGetsItsCallback()
        {
            string address = "net.tcp://127.0.0.1:" + FreePort() + "/notice";
            using (var host = new ServiceHost(typeof(NoticeService)))
            {
                host.AddServiceEndpoint(typeof(INoticeService), new NetTcpBinding(SecurityMode.None), address);
                host.Open();

                // Mono's duplex channel never finishes a graceful close, so a short close timeout
                // lets CloseConnectionOrAbort fall back to Abort; Mono's factory then refuses a
                // second close, so the helper is not disposed as well.
                var binding = new NetTcpBinding(SecurityMode.None) { CloseTimeout = TimeSpan.FromSeconds(1) };
                var receiver = new NoticeReceiver();
                var helper = new VCChannelFactoryHelper<INoticeService>(address, binding, DataTypes, receiver);
                helper.OpenChannelOrDispose().Subscribe("axis");
                // Bounds the wait at ten seconds; false means the callback never arrived.
                Assert.True(receiver.Received.WaitOne(10000));
                Assert.Equal("hello axis", receiver.Text);
                helper.CloseConnectionOrAbort();
            }
        }

        [Fact]
        public void InvalidParametersLeaveNoFactory()
        {
            // An empty address, a null binding and a duplex contract with a null callback object
            // each give a null channel rather than an exception.
            Assert.Null(new VCChannelFactoryHelper<IEchoService>("", new BasicHttpBinding(), null).OpenChannelOrDispose());
            Assert.Null(new VCChannelFactoryHelper<IEchoService>("http://127.0.0.1:1/x", null, null).OpenChannelOrDispose());
            Assert.Null(new VCChannelFactoryHelper<INoticeService>("net.tcp://127.0.0.1:1/x", new NetTcpBinding(), null, null).OpenChannelOrDispose());
            // This helper is closed before it ever opened, and opening it afterwards still yields
            // null for the blank address.
            var helper = new VCChannelFactoryHelper<IEchoService>(" ", new BasicHttpBinding(), DataTypes);
            helper.CloseConnectionOrAbort();
            Assert.Null(helper.OpenChannelOrDispose());
        }
    }
}
