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

    /// <summary>
    /// Only the root keeps OpenMcdf's object. Every other storage, and every stream, keeps its
    /// path (parent and name) and opens its entry afresh for each call: an OpenMcdf object kept
    /// while siblings are added writes its stale copy of the entry's links back.
    /// </summary>
    public class CFStorage
    {
        private readonly RootStorage _root;
        private readonly CFStorage _parent;
        private readonly string _name;

        internal CFStorage(RootStorage root)
        {
            _root = root;
        }

        private CFStorage(CFStorage parent, string name)
        {
            _parent = parent;
            _name = name;
        }

        internal Storage Open()
        {
            return _parent == null ? _root : _parent.Open().OpenStorage(_name);
        }

        public CFStorage AddStorage(string storageName)
        {
            return Call(() =>
            {
                Storage storage = Open();
                if (storage.ContainsEntry(storageName))
                    throw new CFDuplicatedItemException("Storage " + storageName + " already exists.");
                storage.CreateStorage(storageName);
                return new CFStorage(this, storageName);
            });
        }

        public CFStorage GetStorage(string storageName)
        {
            return Call(() =>
            {
                Storage storage;
                if (!Open().TryOpenStorage(storageName, out storage))
                    throw new CFItemNotFound("Storage " + storageName + " not found.");
                return new CFStorage(this, storageName);
            }, true);
        }

        public CFStream AddStream(string streamName)
        {
            return Call(() =>
            {
                Storage storage = Open();
                if (storage.ContainsEntry(streamName))
                    throw new CFDuplicatedItemException("Stream " + streamName + " already exists.");
                storage.CreateStream(streamName).Dispose();
                return new CFStream(this, streamName);
            });
        }

        public CFStream GetStream(string streamName)
        {
            return Call(() =>
            {
                CfbStream stream;
                if (!Open().TryOpenStream(streamName, out stream))
                    throw new CFItemNotFound("Stream " + streamName + " not found.");
                stream.Dispose();
                return new CFStream(this, streamName);
            }, true);
        }

        public void Delete(string entryName)
        {
            Call(() =>
            {
                Storage storage = Open();
                if (!storage.ContainsEntry(entryName))
                    throw new CFItemNotFound("Entry " + entryName + " not found.");
                storage.Delete(entryName);
                return true;
            });
        }

        /// <summary>
        /// Turns OpenMcdf 3's exceptions into the CF exceptions the callers catch. A name that is
        /// null, too long or holds a character a name may not have is a CFException, and for a
        /// lookup it is not found.
        /// </summary>
        internal static T Call<T>(Func<T> action, bool lookup = false)
        {
            try
            {
                return action();
            }
            catch (ArgumentException e)
            {
                throw lookup ? new CFItemNotFound(e.Message) : new CFException(e.Message, e);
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
        private readonly CFStorage _parent;
        private readonly string _name;

        internal CFStream(CFStorage parent, string name)
        {
            _parent = parent;
            _name = name;
        }

        public byte[] GetData()
        {
            return CFStorage.Call(() =>
            {
                using (CfbStream stream = _parent.Open().OpenStream(_name))
                {
                    var data = new byte[stream.Length];
                    int read = 0, n;
                    while (read < data.Length && (n = stream.Read(data, read, data.Length - read)) > 0)
                        read += n;
                    return data;
                }
            });
        }

        /// <summary>
        /// Replaces the whole content of the stream.
        /// </summary>
        public void SetData(byte[] data)
        {
            CFStorage.Call(() =>
            {
                using (CfbStream stream = _parent.Open().OpenStream(_name))
                {
                    stream.SetLength(0);
                    stream.Write(data, 0, data.Length);
                    stream.Flush();
                }
                return true;
            });
        }
    }
}
