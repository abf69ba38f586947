using System;
using System.IO;
using OpenMcdf; //3rdPI
using Siemens.SAF.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Class implementing the IVCCompoundFileHelper interface to handle the openMCDF compoundfile api.
    /// OpenMCDF: http://www.openmcdf.net/.
    /// </summary>
    public class VCCompoundFileHelper : IVCCompoundFileHelper, IDisposable
    {
        /// <summary>
        /// Holds at most one open file. Null means nothing is open, and Close, Commit and
        /// OpenRootStorage check for that first.
        /// </summary>
        private CompoundFile _compoundFile;
        /// <summary>
        /// Set by OpenCompoundFile even when opening fails. Only Commit reads it, to refuse saving.
        /// </summary>
        private bool _readOnly;

        public VCCompoundFileHelper()
        {
        }

        #region IVCCompoundFile interface implementation

        /// <summary>
        /// Creates an compoundFile at the given path. If an file already exists there, the file can be overwritten.
        /// </summary>
        /// <param name="path">The path where the compoundfile shall be created. Missing directories are auto-created.</param>
        /// <param name="overwriteExisting">Enables or disables the overwriting of existing files.</param>
        public bool CreateCompoundFile(string path, bool overwriteExisting)
        {
            // A file still open in this helper is closed first. The new empty in-memory compound
            // file is saved to path below and then always closed in the finally block.
            _compoundFile?.Close();
            _compoundFile = new CompoundFile();

            // With overwriteExisting true the existence check is skipped, and Save is called on
            // the existing path.
            if (!overwriteExisting)
            {
                SUFileHelper sui = new SUFileHelper(path);
                if (sui.Exists())
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(),
                        "Could not create compoundfile at \"{0}\", the file already exists and the overwrite option was set to false.",
                        path);
                    return false;
                }
            }
            // Null is treated as failure. An empty string skips directory creation below.
            string directoryPath = new SUFileHelper(path).GetDirPath();
            if (directoryPath == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not receive directory path for compoundFile: \"{0}\"", path);
                return false;
            }
            if (!string.IsNullOrEmpty(directoryPath))
            {
                SUDirHelper sdi = new SUDirHelper(directoryPath);
                // Create is attempted only when the directory is missing.
                if (!sdi.Exists() && !sdi.Create())
                {
                    SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not create directory path for compoundFile: \"{0}\"", path);
                    return false;
                }
            }

            try
            {
                _compoundFile.Save(path);
            }
            catch (CFException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Creating the compound file \"{0}\" failed with \"{1}\"", path,
                    ex.Message);
                return false;
            }
            catch (IOException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Creating the compound file \"{0}\" failed with \"{1}\"", path,
                    ex.Message);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(),
                    "Creating the compound file \"{0}\" failed with \"{1}\", is the file locked or readonly?", path,
                    ex.Message);
                return false;
            }
            finally
            {
                // Runs after success and failure alike, so a failed create leaves no file held by
                // this helper. On success the saved file is reopened from disk for update.
                _compoundFile.Close();
                _compoundFile = null;
            }

            // now open the newly created file for further use.
            return OpenCompoundFile(path, false);
        }

        /// <summary>
        /// Opens an existing compound file at a given location.
        /// </summary>
        public bool OpenCompoundFile(string path, bool readOnly)
        {
            // A file still open in this helper is closed before another is opened.
            _compoundFile?.Close();
            _compoundFile = null;
            _readOnly = readOnly;

            // set file opening mode, fixed configuration to Default.
            CFSUpdateMode updateMode = CFSUpdateMode.Update;
            if (readOnly)
            {
                updateMode = CFSUpdateMode.ReadOnly;
            }
            try
            {
                // Update mode lets Commit write back to the same file. ReadOnly files are refused
                // in Commit before OpenMcdf is reached.
                _compoundFile = new CompoundFile(path, updateMode, CFSConfiguration.Default);
            }
            catch (CFFileFormatException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Opening the compound file \"{0}\" failed with \"{1}\"", path,
                    ex.Message);
                return false;
            }
            catch (CFCorruptedFileException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Opening the compound file \"{0}\" failed with \"{1}\", file corrupt!",
                    path, ex.Message);
                return false;
            }
            catch (IOException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Opening the compound file \"{0}\" failed with \"{1}\"", path,
                    ex.Message);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(),
                    "Creating the compound file \"{0}\" failed with \"{1}\", is the file locked or readonly?", path,
                    ex.Message);
                return false;
            }
            catch (OutOfMemoryException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(),
                    "Creating the compound file \"{0}\" failed with \"{1}\", file probably corrupt?", path, ex.Message);
                return false;
            }
            // Re-arms Dispose after an earlier Dispose, so a file opened afterwards is still
            // released by it.
            disposed = false;
            return true;
        }

        /// <summary>
        /// Returns the root storage of the opened compound file wrapped in a VCCFStorageHelper
        /// </summary>
        public IVCResult<IVCCFStorageHelper> OpenRootStorage()
        {
            // Failure returns this result, built without a value. Success is built with true
            // below.
            IVCResult<IVCCFStorageHelper> rootStorage = new VCResult<IVCCFStorageHelper>();

            if (_compoundFile == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "There is no compound file opened to open the root storage.");
                return rootStorage;
            }
            CFStorage cfStorage = _compoundFile.RootStorage;

            if (cfStorage == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Root storage of the compound file could not be openend.");
                return rootStorage;
            }

            // Per the summary, storages and streams from this root cannot be used after Close.
            return new VCResult<IVCCFStorageHelper>(new VCCFStorageHelper(cfStorage), true);
        }

        /// <summary>
        /// Closes the compound file, storages and streams derived from the compoundfile can not be accessed after <see cref="Close"/> was called!
        /// </summary>
        /// <returns>
        ///  - true when closing was successfull.
        ///  - false when there was nothing to close.
        ///  - false when closing failed with exception.
        /// </returns>
        public bool Close()
        {
            if (_compoundFile == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Wrn(), "There is no compound file opened to close.");
                return false;
            }

            // If Close throws, _compoundFile stays set, so a later Close or Dispose tries again.
            try
            {
                _compoundFile.Close();
            }
            catch (Exception ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Closing the compound file failed with: \"{0}\"", ex.Message);
                return false;
            }

            _compoundFile = null; //set to null for later assignments.
            return true;
        }

        /// <summary>
        /// Commits the compound file.
        /// </summary>
        public bool Commit(bool releaseMemory)
        {
            if (_compoundFile == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "There is no compound file opened to commit to.");
                return false;
            }

            // Files opened with readOnly true are never committed. This returns before OpenMcdf is
            // called.
            if (_readOnly)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot save changes, the file is opened in readonly mode.");
                return false;
            }

            try
            {
                // releaseMemory is passed straight to OpenMcdf.
                _compoundFile.Commit(releaseMemory);
            }
            catch (Exception ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Committing the changes of the compound file failed with: \"{0}\"", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reomves empty sectors of the compound file and decreases its size.
        /// </summary>
        /// <returns>True if successfull.</returns>
        public bool ShrinkCompoundFile(string fileName)
        {
            try
            {
                // Works on the named file alone. It neither uses nor changes the file held by this
                // helper.
                CompoundFile.ShrinkCompoundFile(fileName);
            }
            catch (Exception ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Shrinking the compound file \"{0}\" failed with: \"{1}\"", fileName, ex.Message);
                return false;
            }
            return true;
        }

        #endregion

        #region Dispose pattern implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            // Close does not set this flag. Dispose after Close finds no file and only marks the
            // object disposed.
            if (disposed) return;

            // Only the explicit Dispose path releases the file. With false nothing is released.
            if (disposing)
            {
                // Dispose managed resources.
                if (_compoundFile != null)
                {
                    _compoundFile.Dispose();
                    _compoundFile = null;
                }
            }
            disposed = true;
        }
        #endregion
    }
}
