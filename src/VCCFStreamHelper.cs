/*
 * Wraps one OpenMcdf stream and reads or replaces its whole content as a byte array. Both
 * operations check that a stream is held, trace failures and report them through a result object
 * or a bool rather than an exception.
 */
using System;
using OpenMcdf;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCCFStreamHelper : IVCCFStreamHelper
    {
        private CFStream _cfStream;

        public VCCFStreamHelper(CFStream intern)
        {
            _cfStream = intern;
        }

        /// <summary>
        /// Returns the stream's complete content; only CFDisposedException is caught here, so other
        /// exceptions from the read reach the caller.
        /// </summary>
        public IVCResult<byte[]> GetData()
        {
            IVCResult<byte[]> res = new VCResult<byte[]>();
            if (_cfStream == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No stream is opened.");
                return res;
            }

            byte[] data = null;

            try
            {
                data = _cfStream.GetData();
            }
            /* Exception can be thrown. Behaviour proven by developers. */
            catch (CFDisposedException exc)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get data from stream: \"{0}\"", exc.Message);
                return res;
            }

            // A null array without an exception is also reported as failure, so a success result
            // always carries an array.
            if (data == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get data from stream.");
                return res;
            }

            return new VCResult<byte[]>(data, true);
        }

        /// <summary>
        /// Writes data as the stream's content and returns true only when the write call returns
        /// without a CFException.
        /// </summary>
        public bool SetData(byte[] data)
        {
            if (_cfStream == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No stream is opened.");
                return false;
            }

            // Null data is rejected before the stream is touched; an empty array is passed on to
            // the stream.
            if (data == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No data given to write.");
                return false;
            }

            try
            {
                _cfStream.SetData(data);
            }
            catch (CFException exc)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "CFException: Could not write data to stream: \"{0}\"", exc.Message);
                return false;
            }

            return true;

        }
    }
}
