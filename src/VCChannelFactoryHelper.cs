/*
 * Wraps a WCF ChannelFactory<T> for one remote address, set up as either a plain or a duplex
 * factory, and hands out channels to that endpoint. A constructor builds the factory and registers
 * extra known types on every operation of the contract. OpenChannelOrDispose then creates
 * channels, and CloseConnectionOrAbort or Dispose ends the factory. Invalid constructor arguments
 * leave the factory null instead of throwing, so later calls take their error paths. Disposing
 * sets the factory to null, and it cannot be reopened afterwards.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCChannelFactoryHelper<T> : IDisposable where T : class
    {
        /// <summary>
        /// Null when the constructor rejected its arguments, and again after Dispose; the members
        /// below either check for this or end up in a catch path.
        /// </summary>
        private ChannelFactory<T> _channelFactory;

        public VCChannelFactoryHelper(string remoteAddress, Binding binding, IList<Type> knownTypes)
        {
            // An empty or whitespace-only address is rejected just like a null one, and the early
            // return leaves the factory null.
            if (binding == null || string.IsNullOrWhiteSpace(remoteAddress))
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Parameters for channel are invalid!");
                return;
            }

            _channelFactory = new ChannelFactory<T>(binding, remoteAddress);

            // Known types are optional here: a null list is skipped silently, unlike in the duplex
            // constructor.
            if (knownTypes != null)
                AddKnownTypes(_channelFactory.Endpoint, knownTypes);
        }
        
        public VCChannelFactoryHelper(string remoteAddress, Binding binding, IList<Type> knownTypes, object callbackObject)
        {
            if (binding == null || string.IsNullOrWhiteSpace(remoteAddress) || callbackObject == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Parameters for channel are invalid!");
                return;
            }

            // The callback object receives the calls the service makes back over the duplex
            // contract.
            _channelFactory = new DuplexChannelFactory<T>(callbackObject, binding, remoteAddress);
            // A null knownTypes list fails inside AddKnownTypes and is traced twice, once there
            // and once here; the factory is kept either way.
            if (!AddKnownTypes(_channelFactory.Endpoint, knownTypes))
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not add known types");
        }

        /// <summary>
        /// Adds each type to each operation of the endpoint's contract, so a contract with 3
        /// operations and 2 types gets 6 Add calls. Returns false without changing anything when
        /// either input is missing.
        /// </summary>
        private bool AddKnownTypes(ServiceEndpoint endpoint, IList<Type> typesToAdd)
        {
            if (typesToAdd == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access type-list");
                return false;
            }

            if (endpoint?.Contract?.Operations == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access operations!");
                return false;
            }

            foreach (var operationDescription in endpoint.Contract.Operations)
                foreach (var type in typesToAdd)
                    operationDescription.KnownTypes.Add(type);

            return true;
        }

        public void CloseConnectionOrAbort()
        {
            if (_channelFactory == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access channel factory!");
                return;
            }
            // ObjectDisposedException derives from InvalidOperationException, so it has to be
            // caught first. An already closed or disposed factory then only logs a warning, while
            // the other failures abort the factory and release it without a graceful close.
            try
            {
                _channelFactory.Close();
            }
            catch (ObjectDisposedException)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Cant close channel, channel is already disposed/closed");
            }
            catch (CommunicationException)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cant close channel properly, aborting connection!");
                _channelFactory.Abort();
            }
            catch (TimeoutException)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cant close channel properly, aborting connection!");
                _channelFactory.Abort();
            }
            catch (InvalidOperationException)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cant close channel properly, aborting connection!");
                _channelFactory.Abort();
            }          
        }

        public T OpenChannelOrDispose()
        {
            var channel = default(T);
            try
            {
                // If the constructor rejected its arguments, the null factory throws here and the
                // catch path is taken.
                channel = _channelFactory.CreateChannel();
            }
            catch (Exception e)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), e.ToString());
                // Any failure disposes the whole helper, so later calls find a null factory; the
                // caller sees only a null channel, because T is a class.
                Dispose();
                return default(T);
            }
            return channel;
        }

        //------------------------------- IDisposable-Pattern -------------------------------//
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The null check makes repeated Dispose calls do nothing, and clearing the field sends
            // later Close or Open calls to their error paths.
            if (disposing && _channelFactory != null)
            {
                ((IDisposable)_channelFactory).Dispose();
                _channelFactory = null;
            }
        }
    }
}
