/*
 * Wraps one OpenMcdf compound-file storage and exposes adding, opening and deleting of its child
 * storages and streams, returning result objects instead of throwing. Each child it opens or
 * creates is wrapped in a new VCCFStorageHelper or VCCFStreamHelper, so callers can walk down the
 * storage tree by chaining calls on the returned helpers. Every operation first checks that a
 * storage is held, traces any OpenMcdf exception and returns the default-constructed result on
 * failure. OpenOrCreateStorageForWriting builds on GetStorage and AddStorage to open a child
 * storage or fall back to creating it.
 */
using System;
using OpenMcdf;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Holds no state of its own besides the wrapped storage, so several helpers can wrap storages
    /// of the same compound file side by side.
    /// </summary>
    public class VCCFStorageHelper : IVCCFStorageHelper
    {
        /// <summary>
        /// May be null when the constructor is given null; each public method tests for this before
        /// touching it and fails with a trace.
        /// </summary>
        private CFStorage _intern;

        public VCCFStorageHelper(CFStorage intern)
        {
            _intern = intern;
        }

        /// <summary>
        /// Creates a child storage named storageName inside the wrapped storage and returns a
        /// helper wrapping the new child.
        /// </summary>
        public IVCResult<IVCCFStorageHelper> AddStorage(string storageName)
        {
            var res = new VCResult<IVCCFStorageHelper>();

            // Without a wrapped storage there is nothing to add to, so the default-constructed
            // result is returned at once.
            if (_intern == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No storage opened!");
                return res;
            }

            CFStorage storage = null;
            // The handlers below only trace and return the default-constructed result; any handler
            // for a type derived from CFException has to stay above the CFException catch, since
            // C# rejects a catch made unreachable by an earlier one.
            try
            {
                storage = _intern.AddStorage(storageName);
            }
            catch (CFDisposedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot add storage: \"{0}\"", ex.Message);
                return res;
            }
            catch (CFDuplicatedItemException exd)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot add storage: \"{0}\"", exd.Message);
                return res;
            }
            catch (CFException exd)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot add storage: \"{0}\"", exd.Message);
                return res;
            }

            // A null storage that came back without an exception is treated the same as a failed
            // add.
            if (storage == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not create new storage");
                return res;
            }

            // The success result is built with true and a fresh helper over the child, so later
            // calls on it work inside the child storage.
            return new VCResult<IVCCFStorageHelper>(new VCCFStorageHelper(storage), true);
        }

        /// <summary>
        /// Opens an existing child storage by name; it never creates one.
        /// </summary>
        public IVCResult<IVCCFStorageHelper> GetStorage(string storageName)
        {
            var res = new VCResult<IVCCFStorageHelper>();
            if (_intern == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No storage opened!");
                return res;
            }

            CFStorage storage = null;

            try
            {
                storage = _intern.GetStorage(storageName);
            }
            /* Exception can be thrown. Behaviour proven by developers. */
            catch (CFItemNotFound ex)
            {
                // A missing storage is traced only at information level;
                // OpenOrCreateStorageForWriting meets this case every time it has to create the
                // storage.
                SLBTracer.Text(SLBTraceLevelProvider.Inf(), "Could not get storage: \"{0}\"", ex.Message);
                return res;
            }
            catch (CFDisposedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get storage: \"{0}\"", ex.Message);
                return res;
            }

            if (storage == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get storage.");
                return res;
            }

            return new VCResult<IVCCFStorageHelper>(new VCCFStorageHelper(storage), true);
        }

        /// <summary>
        /// Same flow as AddStorage, but creates a child stream and returns a VCCFStreamHelper for
        /// reading or writing its bytes.
        /// </summary>
        public IVCResult<IVCCFStreamHelper> AddStream(string streamName)
        {
            var res = new VCResult<IVCCFStreamHelper>();
            if (_intern == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No storage opened!");
                return res;
            }

            CFStream stream = null;

            try
            {
                stream = _intern.AddStream(streamName);
            }
            catch (CFDisposedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot add stream: \"{0}\"", ex.Message);
                return res;
            }
            catch (CFDuplicatedItemException exd)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot add stream: \"{0}\"", exd.Message);
                return res;
            }
            catch (CFException exd)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot add stream: \"{0}\"", exd.Message);
                return res;
            }

            if (stream == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot add stream");
                return res;
            }

            return new VCResult<IVCCFStreamHelper>(new VCCFStreamHelper(stream), true);
        }

        /// <summary>
        /// Same flow as GetStorage for streams, except that a missing stream is traced as an error.
        /// </summary>
        public IVCResult<IVCCFStreamHelper> GetStream(string streamName)
        {
            var res = new VCResult<IVCCFStreamHelper>();
            if (_intern == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No storage opened!");
                return res;
            }

            CFStream stream = null;

            try
            {
                stream = _intern.GetStream(streamName);
            }
            /* Exception can be thrown. Behaviour proven by developers. */
            catch (CFItemNotFound exd)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get stream: \"{0}\"", exd.Message);
                return res;
            }
            catch (CFDisposedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get stream: \"{0}\"", ex.Message);
                return res;
            }

            if (stream == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get stream.");
                return res;
            }

            return new VCResult<IVCCFStreamHelper>(new VCCFStreamHelper(stream), true);
        }

        /// <summary>
        /// Unlike the other methods, failure is reported as a plain bool, and every exception from
        /// the delete is caught and traced with the entry name.
        /// </summary>
        public bool Delete(string entryName)
        {
            if (_intern == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No storage opened!");
                return false;
            }

            try
            {
                _intern.Delete(entryName);
            }
            catch (Exception e)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not delete \"{0}\": \"{1}\"", entryName, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a helper for the named child storage, opening it if it exists and otherwise
        /// adding it.
        /// </summary>
        public IVCResult<IVCCFStorageHelper> OpenOrCreateStorageForWriting(string storageName)
        {
            var result = GetStorage(storageName);

            if (!result.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Inf(), "Could not open storage \"{0}\", trying to create it.", storageName);
                // The failed lookup result is replaced by the outcome of the add, so the next
                // check tests the creation.
                result = AddStorage(storageName);
            }

            if (!result.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could neither open nor create storage\"{0}\"", storageName);
                // If both attempts fail, a new default-constructed result is returned rather than
                // the one from AddStorage.
                return new VCResult<IVCCFStorageHelper>();
            }

            return result;
            
        }
    }
}
