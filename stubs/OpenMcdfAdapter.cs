// Adapter of the compound file API the library's files use (CompoundFile, CFStorage, CFStream
// and the CF exceptions of OpenMcdf 2.x) over OpenMcdf 3.3.0, the only version the registry
// serves. Each call hands on to OpenMcdf's RootStorage, Storage and CfbStream.
using System;
using System.IO;

namespace OpenMcdf
{
    public enum CFSUpdateMode
    {
        ReadOnly,
        Update
    }

    public enum CFSConfiguration
    {
        Default
    }

    public class CFException : Exception
    {
        public CFException(string message) : base(message) { }
        public CFException(string message, Exception inner) : base(message, inner) { }
    }

    public class CFDisposedException : CFException
    {
        public CFDisposedException(string message, Exception inner) : base(message, inner) { }
    }

    public class CFDuplicatedItemException : CFException
    {
        public CFDuplicatedItemException(string message) : base(message) { }
    }

    public class CFItemNotFound : CFException
    {
        public CFItemNotFound(string message) : base(message) { }
    }

    public class CFFileFormatException : CFException
    {
        public CFFileFormatException(string message, Exception inner) : base(message, inner) { }
    }

    public class CFCorruptedFileException : CFException
    {
        public CFCorruptedFileException(string message, Exception inner) : base(message, inner) { }
    }

    public class CompoundFile : IDisposable
    {
        private RootStorage _root;

        /// <summary>
        /// A new, empty compound file in memory.
        /// </summary>
        public CompoundFile()
        {
            _root = OpenMcdf.RootStorage.CreateInMemory(Version.V3, StorageModeFlags.None);
        }

        /// <summary>
        /// Opens a file. In Update mode the root is transacted, so changes reach the file on
        /// Commit.
        /// </summary>
        public CompoundFile(string fileName, CFSUpdateMode updateMode, CFSConfiguration configuration)
        {
            try
            {
                _root = updateMode == CFSUpdateMode.Update
                    ? OpenMcdf.RootStorage.Open(fileName, FileMode.Open, FileAccess.ReadWrite, StorageModeFlags.Transacted)
                    : OpenMcdf.RootStorage.OpenRead(fileName, StorageModeFlags.None);
            }
            catch (FileFormatException e)
            {
                throw new CFFileFormatException(e.Message, e);
            }
            catch (EndOfStreamException e)
            {
                throw new CFCorruptedFileException(e.Message, e);
            }
        }

        public CFStorage RootStorage
        {
            get { return _root == null ? null : new CFStorage(_root); }
        }

        /// <summary>
        /// Writes the whole content to a new file at fileName.
        /// </summary>
        public void Save(string fileName)
        {
            using (var file = OpenMcdf.RootStorage.Create(fileName, Version.V3, StorageModeFlags.None))
            {
                CFStorage.Call(() => { _root.CopyTo(file); return true; });
            }
        }

        /// <summary>
        /// releaseMemory has no effect here: OpenMcdf 3 keeps no copy to release.
        /// </summary>
        public void Commit(bool releaseMemory)
        {
            CFStorage.Call(() => { _root.Commit(); return true; });
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (_root != null)
            {
                _root.Dispose();
                _root = null;
            }
        }

        /// <summary>
        /// Rewrites the file with its live content only, dropping free sectors.
        /// </summary>
        public static void ShrinkCompoundFile(string fileName)
        {
            using (var copy = new MemoryStream())
            {
                using (var source = OpenMcdf.RootStorage.OpenRead(fileName, StorageModeFlags.None))
                using (var target = OpenMcdf.RootStorage.Create(copy, Version.V3, StorageModeFlags.LeaveOpen))
                {
                    source.CopyTo(target);
                }
                File.WriteAllBytes(fileName, copy.ToArray());
            }
        }
    }

    public class CFStorage
    {
        private readonly Storage _storage;

        internal CFStorage(Storage storage)
        {
            _storage = storage;
        }

        public CFStorage AddStorage(string storageName)
        {
            return Call(() =>
            {
                if (_storage.ContainsEntry(storageName))
                    throw new CFDuplicatedItemException("Storage " + storageName + " already exists.");
                return new CFStorage(_storage.CreateStorage(storageName));
            });
        }

        public CFStorage GetStorage(string storageName)
        {
            return Call(() =>
            {
                Storage storage;
                if (!_storage.TryOpenStorage(storageName, out storage))
                    throw new CFItemNotFound("Storage " + storageName + " not found.");
                return new CFStorage(storage);
            });
        }

        public CFStream AddStream(string streamName)
        {
            return Call(() =>
            {
                if (_storage.ContainsEntry(streamName))
                    throw new CFDuplicatedItemException("Stream " + streamName + " already exists.");
                return new CFStream(_storage.CreateStream(streamName));
            });
        }

        public CFStream GetStream(string streamName)
        {
            return Call(() =>
            {
                CfbStream stream;
                if (!_storage.TryOpenStream(streamName, out stream))
                    throw new CFItemNotFound("Stream " + streamName + " not found.");
                return new CFStream(stream);
            });
        }

        public void Delete(string entryName)
        {
            Call(() =>
            {
                if (!_storage.ContainsEntry(entryName))
                    throw new CFItemNotFound("Entry " + entryName + " not found.");
                _storage.Delete(entryName);
                return true;
            });
        }

        /// <summary>
        /// Turns OpenMcdf 3's exceptions into the CF exceptions the callers catch.
        /// </summary>
        internal static T Call<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (ObjectDisposedException e)
            {
                throw new CFDisposedException(e.Message, e);
            }
            catch (FileFormatException e)
            {
                throw new CFFileFormatException(e.Message, e);
            }
            catch (Exception e) when (e is NotSupportedException || e is IOException || e is InvalidOperationException)
            {
                throw new CFException(e.Message, e);
            }
        }
    }

    public class CFStream
    {
        private readonly CfbStream _stream;

        internal CFStream(CfbStream stream)
        {
            _stream = stream;
        }

        public byte[] GetData()
        {
            return CFStorage.Call(() =>
            {
                var data = new byte[_stream.Length];
                _stream.Position = 0;
                int read = 0, n;
                while (read < data.Length && (n = _stream.Read(data, read, data.Length - read)) > 0)
                    read += n;
                return data;
            });
        }

        /// <summary>
        /// Replaces the whole content of the stream.
        /// </summary>
        public void SetData(byte[] data)
        {
            CFStorage.Call(() =>
            {
                _stream.SetLength(0);
                _stream.Write(data, 0, data.Length);
                _stream.Flush();
                return true;
            });
        }
    }
}
