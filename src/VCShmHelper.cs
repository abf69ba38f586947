/*
 * Wraps a named memory-mapped file as a fixed-size byte region that several processes can share,
 * and offers bounds-checked typed reads and writes at byte offsets. An instance either opens an
 * existing mapping with a size the caller supplies, or creates a new one whose size is rounded up
 * to a multiple of 32768 bytes. Both paths then map one view accessor over the whole region, and
 * IsReady stays false until the mapping and the accessor both exist. Reads and writes check
 * readiness and that their last byte lies below ByteSize, trace problems through SLBTracer, and
 * report failure through a result object or a false return. Only an instance that created the
 * mapping may grow it: it copies the contents out, recreates the mapping under the same name and
 * copies the contents back.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCShmHelper : IVCShmHelper
    {
        /// <summary>
        /// Null until OpenSharedMemory or CreateSharedMemory stores it. It stays set after
        /// CloseSharedMemory, which is how ResizeSharedMemory can recreate the mapping under the
        /// same name.
        /// </summary>
        public string Name { get { return _name; } }
        /// <summary>
        /// After CreateSharedMemory this is the page-rounded size, not the requested one. After
        /// OpenSharedMemory it is exactly the value the caller passed, and every bounds check
        /// trusts that value.
        /// </summary>
        public ulong ByteSize { get { return _byteSize; } }

        /// <summary>
        /// Only records settings; nothing is mapped yet, so IsReady is false until an open or
        /// create succeeds. The readOnly flag picks the view access used by OpenSharedMemory and
        /// makes every write method refuse. CreateSharedMemory still maps a read-write view
        /// whatever the flag says.
        /// </summary>
        public VCShmHelper(bool readOnly)
        {
            _theSharedMemoryAccessor = null;
            _theSharedMemory = null;
            _readOnly = readOnly;
            _byteSize = 0;
            _shmCreated = false;
            _name = null;
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the mapping and then the view accessor, and nulls both fields; nulling them is
        /// what turns IsReady false. Name, size and the created flag are left as they were. Nothing
        /// is released when disposing is false. CloseSharedMemory reuses this path directly.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (null != _theSharedMemory)
                {
                    _theSharedMemory.Dispose();
                    _theSharedMemory = null;
                }

                if (null != _theSharedMemoryAccessor)
                {
                    _theSharedMemoryAccessor.Dispose();
                    _theSharedMemoryAccessor = null;
                }
            }
        }

        #endregion
        #region IVCSharedMemoryHelper implementation
        /// <summary>
        /// The name and size are stored before any check, so they remain set even when opening
        /// fails. The size is not rounded here, and the view is mapped over exactly byteSize bytes
        /// from offset 0.
        /// </summary>
        public bool OpenSharedMemory(string name, ulong byteSize)
        {
            _byteSize = byteSize;
            _name = name;
            if (!OpenExistingSharedMemory())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "failed to open Shared Memory {0}", _name);
                return false;
            }
            if (!GetViewAccessor(_readOnly))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "failed to to get view accessor {0}", _name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Example: a requested size of 40000 becomes 65536, two pages of 32768. The created flag
        /// is set only after both the mapping and the view succeed, so a half-finished create can
        /// never be resized.
        /// </summary>
        public bool CreateSharedMemory(string name, ulong size)
        {
            _name = name;
            _byteSize = CalculatePageSizeBasedByteSize(size);
            if (!CreateSM())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to create Shared Memory {0}!", _name);
                return false;
            }
            if (!GetViewAccessor(false))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to to get view accessor {0}!", _name);
                return false;
            }

            // ResizeSharedMemory requires this flag. An instance that only opened the mapping
            // never sets it.
            _shmCreated = true;
            return true;
        }

        /// <summary>
        /// Refuses and returns false when nothing is open. Otherwise it drops both handles and
        /// clears the created flag, but keeps the name and size for a later recreate.
        /// </summary>
        public bool CloseSharedMemory()
        {
            if (!IsReady())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "can not close SHM, because it is not ready");
                return false;
            }

            Dispose(true);
            _shmCreated = false;

            return true;
        }

        public bool IsReady()
        {
            return _theSharedMemory != null && _theSharedMemoryAccessor != null;
        }

		/// <summary>
		/// Rejects only a null name or a zero size. An empty name passes this check and is left for
		/// MemoryMappedFile to reject.
		/// </summary>
		private bool HasValidNameAndSize()
		{
			return _name != null &&
				   _byteSize != 0;
		}

        /// <summary>
        /// The FileNotFoundException branch (no mapping of that name exists) leaves the field null,
        /// so the final test returns false. The IOException branch returns false at once.
        /// </summary>
        private bool OpenExistingSharedMemory()
        {
            if (!HasValidNameAndSize())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid shared memory parameter!");
                return false;
            }

            try
            {
                _theSharedMemory = MemoryMappedFile.OpenExisting(_name);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "FileNotFoundException: {0}", ex.ToString());
                _theSharedMemory = null;
            }
            catch (System.IO.IOException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "IOException: {0}!", ex.ToString());
                return false;
            }

            return _theSharedMemory != null;
        }

		/// <summary>
		/// Only grows the region, and only when this instance created it. The steps run in this
		/// order: copy the current bytes out, close, create again under the same name with the new
		/// (rounded) size, then write the old bytes back from offset 0. The steps must not be
		/// reordered, because closing drops the only view the bytes can be read from.
		/// </summary>
		public bool ResizeSharedMemory(ulong newByteSize)
		{
			if (!IsReady())
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Shared Memory not ready -> can't resize!");
                return false;
			}

			if (!HasValidNameAndSize())
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "invalid Shared Memory name or size  -> can't resize!");
                return false;
			}

			// Example: with 65536 bytes mapped, asking for 40000 returns true and changes nothing.
			// Asking for exactly 65536 is not caught here and goes through the full recreate.
			if (_byteSize > newByteSize)
			{
				return true;
			}

			// Only the creating instance may resize, because the mapping is recreated with
			// CreateNew under its own name.
			if (!_shmCreated)
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Shared Memory created by another instance -> can't resize!");
                return false;
			}

			// Sized from the old _byteSize, which must be captured now because CreateSharedMemory
			// overwrites it below.
			byte[] data = new byte[_byteSize];
			if (!SaveSharedMemory(ref data))
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "can't save existing shared memory data!");
                return false;
			}

			// From here on the instance is closed. A failure in any later step returns false, and
			// the saved contents then exist only in this local array.
			if (!CloseSharedMemory())
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "can't close Shared Memory!");
                return false;
			}

			if (!CreateSharedMemory(_name, newByteSize))
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "can't create Shared Memory!");
                return false;
			}

			// The old bytes fill the start of the new region, from offset 0 up to the old size.
			if (!RestoreSharedMemory(ref data))
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "can't restore shared memory data!");
                return false;
			}

			// Success means the new view spans exactly the rounded size that CreateSharedMemory
			// stored.
			return _theSharedMemoryAccessor.Capacity == (long)_byteSize;
		}

        /// <summary>
        /// Copies the first _byteSize bytes of the view, starting at offset 0, into the caller's
        /// array. The array must be at least that long or the read throws an exception that is
        /// caught here. The array is filled in place.
        /// </summary>
        private bool SaveSharedMemory(ref byte[] byteArray)
        {
            try
            {

                _theSharedMemoryAccessor.ReadArray<byte>(0, byteArray, 0, (int)_byteSize);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentOutOfRangeException: {0}", ex.ToString());
                return false;
            }
            catch (ArgumentNullException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", ex.ToString());
                return false;
            }
            catch (ArgumentException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", ex.ToString());
                return false;
            }
            catch (NotSupportedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", ex.ToString());
                return false;
            }
            catch (ObjectDisposedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ObjectDisposedException: {0}", ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the whole array into the view starting at offset 0, so its length must fit within
        /// the current view. The final catch-all also turns any exception not listed above into a
        /// false return.
        /// </summary>
        private bool RestoreSharedMemory(ref byte[] byteArray)
        {
            try
            {
                _theSharedMemoryAccessor.WriteArray<byte>(0, byteArray, 0, byteArray.Length);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentOutOfRangeException: {0}", ex.ToString());
                return false;
            }
            catch (ArgumentNullException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", ex.ToString());
                return false;
            }
            catch (ArgumentException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", ex.ToString());
                return false;
            }
            catch (NotSupportedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", ex.ToString());
                return false;
            }
            catch (ObjectDisposedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ObjectDisposedException: {0}", ex.ToString());
                return false;
            }
            catch (OverflowException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "OverflowException: {0}", ex.ToString());
                return false;
            }
            catch (Exception ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Exception: {0}", ex.ToString());
                return false;
            }

            return true;
        }

		/// <summary>
		/// Needs the name and the already rounded size. CreateNew throws IOException when a mapping
		/// of this name already exists, and that case returns false here.
		/// </summary>
		private bool CreateSM()
		{
			if (!HasValidNameAndSize())
			{
				SLBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid shared memory parameter!");
				return false;
			}

            try
            {
                _theSharedMemory = MemoryMappedFile.CreateNew(_name, (long)_byteSize);
            }
            catch (ArgumentException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}!", ex.ToString());
                return false;
            }
            catch (System.IO.IOException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "IOException: {0}!", ex.ToString());
                return false;
            }

			return _theSharedMemory != null;
		}

		/// <summary>
		/// Maps one view from offset 0 over _byteSize bytes. If the accessor cannot be obtained,
		/// the mapping is disposed as well, so a failed open or create is not left holding a
		/// mapping without a view.
		/// </summary>
		private bool GetViewAccessor(bool readOnly)
		{
			if (_name == null || _byteSize == 0)
			{
				SLBTracer.Text(SLBTraceLevelProvider.Err(), "not ready to get ViewAccessor");
				return false;
			}

            // The read-only flag only narrows the view's access. The write methods reject writes
            // earlier through IsReadOnly.
            MemoryMappedFileAccess memoryMappedFileAccess = readOnly ?
                                                    MemoryMappedFileAccess.Read :
                                                    MemoryMappedFileAccess.ReadWrite;

			try
			{
                _theSharedMemoryAccessor = _theSharedMemory.CreateViewAccessor(0, (long)_byteSize, memoryMappedFileAccess);
			}
			catch (UnauthorizedAccessException ex)
			{
				SLBTracer.Text(SLBTraceLevelProvider.Err(), "UnauthorizedAccessException: {0}", ex.ToString());
				_theSharedMemoryAccessor = null;
			}
            catch (System.IO.IOException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "IOException: {0}!", ex.ToString());
                _theSharedMemoryAccessor = null;
            }

			if (_theSharedMemoryAccessor == null)
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get ViewAccessor!");
                _theSharedMemory.Dispose();
                _theSharedMemory = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Valid offsets run from 0 to _byteSize - 1. Callers pass the last byte of the span they
        /// will touch, not its start. Example: with 65536 bytes, a 4-byte read at 65532 checks
        /// 65535 and passes, while one at 65533 checks 65536 and fails.
        /// </summary>
        private bool CheckOffset(ulong nOffset)
        {
            if ((nOffset >= _byteSize) || (nOffset < 0))
            {
                return false;
            }

            return true;
        }

        #endregion
        #region IVCSharedMemoryHelper implementation
        /// <summary>
        /// Reads one value of T at a byte offset. On any failure it returns the default-constructed
        /// result, and its readiness and bounds checks run before the accessor is touched.
        /// </summary>
        public IVCByteResult<T> Read<T>(ulong nByteOffset) where T : struct
        {
            var ret = new VCByteResult<T>();

			if (!IsReady())
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Shared memory not available");
				return ret;
			}

            // check 
            if (!CheckOffset(nByteOffset + (ulong)GetTypeSize<T>() - 1))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Offset {0} out of range", nByteOffset);
                return ret;
            }

            T data = default(T);

            try
            {
                _theSharedMemoryAccessor.Read<T>((long)nByteOffset, out data);
            }
            catch (ArgumentException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", ex.ToString());
                return ret;
            }
            catch (NotSupportedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", ex.ToString());
                return ret;
            }
            catch (ObjectDisposedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", ex.ToString());
                return ret;
            }

            // The reported byte count comes from GetTypeSize, so a char counts as 2 bytes.
            return new VCByteResult<T>(data, (uint)GetTypeSize<T>(), true);
        }

		/// <summary>
		/// A request for zero elements is rejected before the readiness check. The span checked is
		/// the number of elements times GetTypeSize&lt;T&gt;.
		/// </summary>
		public IVCByteResult<T[]> ReadArray<T>(ulong nByteOffset, uint nElements) where T : struct
		{
			var ret = new VCByteResult<T[]>();
			if (nElements == 0)
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid element size!");
                return ret;
			}

            T[] data = new T[nElements];

			// check 
			if (!IsReady())
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "SharedMemory is not ready!");
                return ret;
			}

            // Example: 3 ints at offset 8 give 12 bytes, so offset 19 must be below _byteSize.
            uint nReadBytes = (uint)data.Length * (uint)GetTypeSize<T>();
            if (!CheckOffset(nByteOffset + nReadBytes - 1))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Offset {0} with {1} bytes to read is out of range!", nByteOffset, nReadBytes);
                return ret;
            }

            try
            {
                _theSharedMemoryAccessor.ReadArray<T>((long)nByteOffset,
                                                       data,
                                                       0,
                                                       data.Length);
            }
            catch (ArgumentException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", ex.ToString());
                return ret;
            }
            catch (NotSupportedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", ex.ToString());
                return ret;
            }
            catch (ObjectDisposedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", ex.ToString());
                return ret;
            }

			// The returned BytesUsed is the full byte span read, and it is the caller's way to
			// advance past the array.
			return new VCByteResult<T[]>(data, nReadBytes, true);
        }

		/// <summary>
		/// Reads exactly nMaxLength UTF-16 chars, 2 bytes each. A zero length succeeds with an
		/// empty string even when nothing is mapped. The resulting string keeps all nMaxLength
		/// chars, including any trailing NUL chars.
		/// </summary>
		public IVCByteResult<string> ReadString(ulong nByteOffset, uint nMaxLength)
		{
            var ret = new VCByteResult<string>();
            if (nMaxLength == 0)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Inf(), "empty string --> no actual reading!");
                return new VCByteResult<string>(string.Empty, 0, true);
            }

            if (!IsReady())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "SharedMemory is not ready!");
                return ret;
            }

            // The last of the 2 * nMaxLength bytes of chars must lie inside the region.
            if (!CheckOffset(nByteOffset + 2u * nMaxLength - 1))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Offset {0} out of range!", nByteOffset);
                return ret;
            }

            // ReadArray repeats the readiness and range checks and converts the byte offset to
            // 2-byte chars.
            var operationResult = ReadArray<char>(nByteOffset, nMaxLength);
            if (!operationResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ReadArray failed!");
                return ret;
            }

			// BytesUsed is 2 * nMaxLength, for example 16 for 8 chars, no matter where a NUL
			// terminator lies in the data.
			return new VCByteResult<string>(new string(operationResult.Value),
											operationResult.BytesUsed,
											true);
		}

        /// <summary>
        /// Reads one byte per character and decodes the bytes as ASCII. Unlike ReadString, a zero
        /// length is treated as an error here.
        /// </summary>
        public IVCByteResult<string> ReadMultiByteString(ulong nByteOffset, uint nMultiByteMaxLength)
        {
            var ret = new VCByteResult<string>();
            if (nMultiByteMaxLength == 0)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "MaxLength is 0!");
                return ret;
            }

            if (!IsReady())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "SharedMemory is not ready!");
                return ret;
            }

            if (!CheckOffset(nByteOffset + nMultiByteMaxLength - 1))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Offset {0} out of range!", nByteOffset);
                return ret;
            }

            var operationResult = ReadArray<byte>(nByteOffset, nMultiByteMaxLength);
            if (!operationResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ReadArray failed!");
                return ret;
            }

            byte[] convByteArray = null;
            string valueStr;
            try
            {
                // Converts the bytes from ASCII to UTF-16 and then decodes them. Bytes above 127
                // become '?' through Encoding.ASCII's default replacement fallback. Trailing NULs
                // are trimmed, so a 10-byte field holding ABC followed by seven zero bytes yields
                // ABC, with BytesUsed still 10.
                convByteArray = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, operationResult.Value);
                valueStr = Encoding.Unicode.GetString(convByteArray).TrimEnd('\0');
            }
            catch (ArgumentNullException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}!", ex.ToString());
                return ret;
            }
            catch (DecoderFallbackException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "DecoderFallbackException: {0}!", ex.ToString());
                return ret;
            }
            catch (EncoderFallbackException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "EncoderFallbackException: {0}!", ex.ToString());
                return ret;
            }

            return new VCByteResult<string>(valueStr,
                                            operationResult.BytesUsed,
                                            true);
        }

        /// <summary>
        /// Bit 0 is the least significant bit of the byte. Example: if the byte holds 5 and the bit
        /// offset is 2, the mask is 4, and 5 &amp; 4 is nonzero, so the result is true.
        /// </summary>
        public IVCResult<bool> ReadBit(ulong nByteOffset, ushort nBitOffset)
        {
            if (!IsReady())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Shared memory not available");
                return new VCResult<bool>(false, false);
            }

            // Bit offsets 0 to 7 are valid, and both limits are checked before any read.
            if (!CheckOffset(nByteOffset) || (nBitOffset > 7))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Offset {0} out of range", nByteOffset);
                return new VCResult<bool>(false, false);
            }

            byte mask = Convert.ToByte(1 << nBitOffset);

            var byteReadResult = Read<byte>(nByteOffset);
            if (!byteReadResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "reading byte at {0} failed", nByteOffset);
                return new VCResult<bool>(false, false);
            }

            return new VCResult<bool>((byteReadResult.Value & mask) != 0, true);
        }

        /// <summary>
        /// Writes one value of T at a byte offset. The read-only check comes before the readiness
        /// check, so a read-only instance reports that error even when nothing is mapped. On
        /// success the returned count is GetTypeSize&lt;T&gt;.
        /// </summary>
        public IVCResult<uint> Write<T>(T value, ulong nByteOffset) where T : struct
        {
            var ret = new VCResult<uint>();

			// check
			if (IsReadOnly())
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Write is not allowed on read-only shared memory!");
                return ret;
			}

            if (!IsReady())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Shared memory not available");
                return ret;
            }

            uint byteCntToWrite = (uint)GetTypeSize<T>();
            // check 
            if (!CheckOffset(nByteOffset + (byteCntToWrite - 1)))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Offset {0} out of range", nByteOffset);
                return ret;
            }

            try
            {
                _theSharedMemoryAccessor.Write<T>((long)nByteOffset, ref value);
            }
            catch (ArgumentException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", ex.ToString());
                return ret;
            }
            catch (NotSupportedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", ex.ToString());
                return ret;
            }
            catch (ObjectDisposedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ObjectDisposedException: {0}", ex.ToString());
                return ret;
            }

			return new VCResult<uint>(byteCntToWrite, true);
        }

        /// <summary>
        /// Writes the UTF-16 bytes of the string and then one 2-byte zero char. Example: "AB" at
        /// offset 100 writes bytes 100 to 103, then the zero char at 104 and 105, and returns 6. A
        /// null or empty string fails inside WriteString, so no lone terminator is ever written. If
        /// the terminator write fails, the string bytes stay written.
        /// </summary>
        public IVCResult<uint> WriteTerminatedString(string value, ulong nByteOffset)
        {
            var ret = new VCResult<uint>();

            ulong nByteOffsetCurrBak = nByteOffset;
            uint nByteCntWrittenTotal = 0;
            IVCResult<uint> operationResult = WriteString(value, nByteOffsetCurrBak);
            if (!operationResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to write string!");
                return ret;
            }
            // Moves past the string bytes so the terminator follows them directly.
            nByteOffsetCurrBak += operationResult.Value;
            nByteCntWrittenTotal = operationResult.Value;

            // Two zero bytes form one UTF-16 NUL char, matching the 2-byte chars that ReadString
            // reads.
            byte[] terminator = new byte[2];
            operationResult = WriteArray<byte>(nByteOffsetCurrBak, terminator);
            if (!operationResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to write string terminator!");
                return ret;
            }

            nByteCntWrittenTotal += operationResult.Value;

            return new VCResult<uint>(nByteCntWrittenTotal, true);
        }

        /// <summary>
        /// Encodes the string with Encoding.Unicode, which is UTF-16 little-endian at 2 bytes per
        /// char, and adds no terminator. A null or empty string is rejected. The returned count is
        /// the byte count from WriteArray.
        /// </summary>
        public IVCResult<uint> WriteString(string value, ulong nByteOffset)
        {
            var ret = new VCResult<uint>();
            if (string.IsNullOrEmpty(value))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "String is null!");
                return ret;
            }

            // check
            if (IsReadOnly())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Write is not allowed on read-only shared memory!");
                return ret;
            }

            if (!IsReady())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Shared memory not available");
                return ret;
            }

            Byte[] stringBytes = null;
            try
            {
                stringBytes = Encoding.Unicode.GetBytes(value);
            }
            catch (ArgumentException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", ex.ToString());
                return ret;
            }
            uint nByteCntToWrite = (uint)(stringBytes != null ? stringBytes.Length : 0);

            // check 
            if (!CheckOffset(nByteOffset + nByteCntToWrite - 1))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Offset {0} out of range", nByteOffset);
                return ret;
            }

            // WriteArray repeats the read-only, readiness and range checks on these bytes before
            // writing them.
            return this.WriteArray<byte>(nByteOffset, stringBytes);
        }

        /// <summary>
        /// Writes whatever bytes VCTypeStringConverter.ToMultiByteArray returns, exactly as they
        /// are, with no terminator added here. A null or empty input string is rejected before the
        /// conversion runs.
        /// </summary>
        public IVCResult<uint> WriteMultiByteString(string value, ulong nByteOffset)
        {
            var ret = new VCResult<uint>();
            if (string.IsNullOrEmpty(value))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "String is null!");
                return ret;
            }

            // check
            if (IsReadOnly())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Write is not allowed on read-only shared memory!");
                return ret;
            }

            if (!IsReady())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Shared memory not available");
                return ret;
            }

            byte[] asciiArray = VCTypeStringConverter.ToMultiByteArray(value);
            if (asciiArray == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Ascii String is null!");
                return ret;
            }
            uint nByteCntToWrite = (uint)asciiArray.Length;


            // check 
            if (!CheckOffset(nByteOffset + nByteCntToWrite - 1))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Offset {0} out of range", nByteOffset);
                return ret;
            }

            return this.WriteArray<byte>(nByteOffset, asciiArray);
        }

        /// <summary>
        /// Reads the byte, changes one bit and writes the byte back, so the other bits keep the
        /// values read just before. Example: the byte holds 5; clearing bit 0 uses mask 1 and gives
        /// 4, and setting bit 1 uses mask 2 and gives 7.
        /// </summary>
        public bool WriteBit(bool value, ulong nByteOffset, ushort nBitOffset)
        {
            // check
            if (IsReadOnly())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Write is not allowed on read-only shared memory!");
                return false;
            }

            if (!IsReady())
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Shared memory not available");
                return false;
            }

            if (!CheckOffset(nByteOffset) || (nBitOffset > 7))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Offset {0} out of range", nByteOffset);
                return false;
            }

            var operationResult =  this.Read<byte>(nByteOffset);
            if (!operationResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "reading byte at {0} failed", nByteOffset);
                return false;
            }
            byte byteVal = operationResult.Value;
            byte mask = Convert.ToByte(1 << nBitOffset);
            if (value)
            {
                byteVal = (byte)(byteVal | mask);
            }
            else
            {
                byteVal = (byte)(byteVal & ~mask);
            }

            // Writes the single changed byte back. Only the success flag of that write is
            // returned.
            return this.Write(byteVal, nByteOffset).Succeeded;
        }

		/// <summary>
		/// Reflects only the constructor flag, not the access of the mapped view.
		/// </summary>
		public bool IsReadOnly()
		{
            return _readOnly;
		}

        /// <summary>
        /// Checks run in this order: read-only, then a null array, then readiness, then range. The
        /// byte count is the array length times GetTypeSize&lt;T&gt;, and it is also the returned
        /// value.
        /// </summary>
        public IVCResult<uint> WriteArray<T>(ulong nByteOffset, T[] data) where T : struct
        {
            var ret = new VCResult<uint>();

			// check
			if (IsReadOnly())
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Write is not allowed on read-only shared memory!");
                return ret;
			}

			if (data == null)
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Given array is null");
                return ret;
			}

			if (!IsReady())
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Shared memory not available");
                return ret;
			}

			// Example: 3 ints at offset 8 give 12 bytes, so offset 19 must be below _byteSize.
			uint nByteCntToWrite = (uint)(data.Length * GetTypeSize<T>());
			// check 
			if (!CheckOffset(nByteOffset + (nByteCntToWrite - 1)))
			{
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Offset {0} with {1}bytes to read is out of range", nByteOffset, nByteCntToWrite);
                return ret;
			}

			try
			{
				_theSharedMemoryAccessor.WriteArray<T>((long)nByteOffset,
														data,
														0,
														data.Length);
            }
            catch (ArgumentException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", ex.ToString());
                return ret;
            }
            catch (NotSupportedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}", ex.ToString());
                return ret;
            }
            catch (ObjectDisposedException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "ObjectDisposedException: {0}", ex.ToString());
                return ret;
            }

            return new VCResult<uint>(nByteCntToWrite, true);
        }
        #endregion
        #region Helpers

        /// <summary>
        /// Marshal.SizeOf gives the marshaled size, which for char is 1 byte, but the accessor
        /// stores a char in 2 bytes. Char is special-cased so that bounds checks and byte counts
        /// match the bytes actually touched. Every other struct uses its marshaled size.
        /// </summary>
        int GetTypeSize<T>() where T : struct
        {
            System.Type dataType = typeof(T);
            int sizeInBytes = 0;

            // char.SizeOf is private
            // in .NET chars are unicode by default, so 2 byte
            // always in terms of .NET and Microsoft only!
            if (dataType == typeof(Char))
            {
                sizeInBytes = 2;
            }
            else
            {
                sizeInBytes = Marshal.SizeOf(dataType);
            }

            return sizeInBytes;
        }

		/// <summary>
		/// Rounds up to the next multiple of the page constant. Example: 40000 / 32768 is 1 with a
		/// remainder, so the result is 2 pages, 65536. An exact multiple is kept as it is, and 0
		/// stays 0, which CreateSM then rejects.
		/// </summary>
		private ulong CalculatePageSizeBasedByteSize(ulong nByteSize)
		{
			var multiplicator = nByteSize / _defaultPageSize;
			if (nByteSize % _defaultPageSize != 0)
			{
				++multiplicator;
			}

			return multiplicator * _defaultPageSize;
		}

		#endregion
		#region Members
		/// <summary>
		/// Non-null only while open. Together with the mapping field below it, it defines IsReady.
		/// </summary>
		MemoryMappedViewAccessor _theSharedMemoryAccessor;
        MemoryMappedFile _theSharedMemory;
        /// <summary>
        /// The region length used by every bounds check and by the view size.
        /// </summary>
        ulong _byteSize;
        readonly bool _readOnly;
        /// <summary>
        /// True only while this instance owns a mapping it created, and it is the gate for
        /// ResizeSharedMemory.
        /// </summary>
        bool _shmCreated;
		string _name;
		/// <summary>
		/// The granularity to which CreateSharedMemory rounds up requested sizes.
		/// </summary>
		const ulong _defaultPageSize = 32768;

		#endregion
	}
}
