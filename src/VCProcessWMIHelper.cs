using System;
using System.Management;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Wraps one WMI Win32_Process instance, keyed by process id, and reads single properties from
    /// it; dispose it to release the WMI object.
    /// </summary>
    internal class VCProcessWMIHelper : IDisposable
    {
        private ManagementObject _processManagementObject = null;
        private bool disposedValue = false;

        /// <summary>
        /// Creates a new VCProcessWMIHelper with the given process Id
        /// </summary>
        /// <param name="processId">The id of the process, the class should take information from</param>
        public VCProcessWMIHelper(int processId)
        {
            // The path names the Win32_Process instance whose Handle key equals the id; the object
            // is only bound here, so a missing process shows up later as a failed property read.
            _processManagementObject = new ManagementObject(string.Format(VCUtilitiesDefines.WMIProcessSelector, processId));
        }

        /// <summary>
        /// Gets Main-Module-Name from the given process
        /// </summary>
        /// <returns>IVCResult of string with the result of this method</returns>
        public IVCResult<string> GetMainModuleModuleName()
        {
            return this.GetProcessPropertyObject<string>(VCUtilitiesDefines.WMIProcessPropertyName);
        }

        /// <summary>
        /// Gets Main-Module-FileName from the given process
        /// </summary>
        /// <returns>IVCResult of string with the result of this method</returns>
        public IVCResult<string> GetMainModuleFileName()
        {
            return this.GetProcessPropertyObject<string>(VCUtilitiesDefines.WMIProcessPropertyExecutablePath);
        }

        /// <summary>
        /// Checks if process is alive.
        /// </summary>
        /// <returns></returns>
        public IVCResult<bool> ExistsProcess()
        {
            // A live process always has at least one thread, so zero threads is taken as not
            // running.
            IVCResult<uint> threadInformation = GetProcessPropertyObject<uint>(VCUtilitiesDefines.WMIProcessPropertyThreadCount);
            if (!threadInformation.Succeeded)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No thread count information available");
                // A failed read gives a failed result rather than false, so callers can tell
                // "unknown" from "not running".
                return new VCResult<bool>();
            }

            return new VCResult<bool>(threadInformation.Value != 0, true);
        }

        /// <summary>
        /// internal helper to read particular process levelproperty from process wmi object
        /// </summary>
        /// <typeparam name="T">Type of result parameter</typeparam>
        /// <param name="propertyName">Name of process-property</param>
        /// <returns>IVCResult of template type with the result</returns>
        private IVCResult<T> GetProcessPropertyObject<T>(string propertyName)
        {
            IVCResult<T> result = new VCResult<T>();

            if (_processManagementObject == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid initialization");
                return result;
            }

            if (string.IsNullOrWhiteSpace(propertyName))
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter");
                return result;
            }

            object queryObject;
            try
            {
                // The indexer fetches the WMI instance on first access, so a process that has
                // exited or an unknown property surfaces here as ManagementException.
                queryObject = _processManagementObject[propertyName];
            }
            catch (ManagementException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Getting process property {0} failed: {1}", propertyName, ex.ToString());
                return result;
            }

            // WMI returns null for properties it cannot fill in, for example an ExecutablePath the
            // caller may not read.
            if (queryObject == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No result");
                return result;
            }
            // The type must match exactly as WMI boxes it: ThreadCount comes back as uint, so
            // asking for int fails here instead of converting.
            if (!(queryObject is T))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Wrong result type, got {0}, expected {1}", queryObject.GetType(), typeof(T));
                return result;
            }

            return new VCResult<T>((T)queryObject, true);
        }

        #region IDisposable Support

        /// <summary>
        /// Guarded by disposedValue, so calling Dispose more than once does nothing after the first
        /// call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_processManagementObject != null)
                    {
                        // dispose wmi-object and delete
                        _processManagementObject.Dispose();
                        // Setting the field to null makes later property reads fail with "Invalid
                        // initialization" instead of touching a disposed object.
                        _processManagementObject = null;
                    }
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose (bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
