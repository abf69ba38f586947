using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{

   
    /// <summary>
    /// Data structure for the communication via shared memory with NCU-SIMCD.
    /// This information shall be read from the shared memory in NCDLL.
    /// </summary>
    public class VCNcuShmHeader
    {
        #region properties
        /// <summary>
        /// Size of the header in bytes
        /// </summary>
        public int HeaderSize { get; set; }

        /// <summary>
        /// Size of the whole shared memory in bytes
        /// </summary>
        public int SharedMemorySize { get; set; }

        /// <summary>
        /// Version information about the data structure (meaning of each byte in the shared memory)
        /// </summary>
        public int HeaderVersion { get; set; }

        /// <summary>
        /// Information about the state of the shared memory communication.
        /// </summary>
        public int SharedMemoryState { get; set; }

        /// <summary>
        /// The name of the shared memory which can be used by SIMCD to access it.
        /// </summary>
        public string SharedMemoryName { get; set; }
        #endregion

        #region methods

        /// <summary>
        /// Constructor, empty
        /// </summary>
        public VCNcuShmHeader()
        {
            HeaderSize = 0;
            HeaderVersion = 0;
            // A header built with this constructor is not valid until it has been filled from
            // shared memory, since IsValid fails while HeaderSize and HeaderVersion are 0.
            SharedMemoryState = (int)ENcuShmState.Invalid;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="headerVersion">Version information for the data structure in the shared memory</param>
        /// <param name="name">Name of the shared memory</param>
        public VCNcuShmHeader(int headerVersion, string name)
        {
            // HeaderSize is fixed at 64 bytes, which is four 4-byte integers plus a 48-byte name
            // field.
            HeaderSize = ByteSize();
            HeaderVersion = headerVersion;
            SharedMemoryState = (int)ENcuShmState.SuccessfulCreated;
            SharedMemoryName = name;
        }

        /// <summary>
        /// Calculates the byte size of the data structure
        /// </summary>
        /// <returns>Byte size of data structure</returns>
        public static int ByteSize()
        {
            // The layout must match ReadFromSharedMemory and WriteToSharedMemory, so adding or
            // reordering a field requires changing all three together.
            return
                4 + // int
                4 + // int
                4 + // int
                4 + // int
                48; // Symbol256
        }

        /// <summary>
        /// Checks if members have been filled in correctly (checks need to be extended)
        /// </summary>
        /// <returns>True if members have been filled in correctly, otherwise false</returns>
        public bool IsValid()
        {
            // SharedMemorySize and SharedMemoryState are not checked, so a header can be valid
            // while reporting any state.
            return !( HeaderSize == 0
                   || HeaderVersion == 0
                   || string.IsNullOrEmpty(SharedMemoryName));
        }

        /// <summary>
        /// Method to read members from shared memory.
        /// </summary>
        /// <param name="sharedMemoryAccess">Interface providing functionalities to read/write from/to shared memory</param>
        /// <returns>
        /// Number of bytes read in case of success,
        /// otherwise fail result.
        /// </returns>
        public VCResult<ulong> ReadFromSharedMemory(IVCShmHelper sharedMemoryAccess)
        {
            VCResult<ulong> res = new VCResult<ulong>();

            if (sharedMemoryAccess == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access shared memory!");
                return res;
            }

            // Reading always starts at offset 0, unlike WriteToSharedMemory, which takes a start
            // offset.
            ulong nextPosition = 0;

            IVCByteResult<int> readResult = sharedMemoryAccess.Read<int>(nextPosition);

            if (!readResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read HeaderSize!");
                return res;
            }
            HeaderSize = readResult.Value;
            // Each field's offset advances by the number of bytes the helper reports, so the read
            // order must stay HeaderSize, SharedMemorySize, HeaderVersion, SharedMemoryState, then
            // name.
            nextPosition += readResult.BytesUsed;

            readResult = sharedMemoryAccess.Read<int>(nextPosition);

            if (!readResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read SharedMemorySize!");
                return res;
            }
            SharedMemorySize = readResult.Value;
            nextPosition += readResult.BytesUsed;

            readResult = sharedMemoryAccess.Read<int>(nextPosition);

            if (!readResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read HeaderVersion!");
                return res;
            }
            HeaderVersion = readResult.Value;
            nextPosition += readResult.BytesUsed;

            readResult = sharedMemoryAccess.Read<int>(nextPosition);

            if (!readResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read HeaderVersion!");
                return res;
            }
            SharedMemoryState = readResult.Value;
            nextPosition += readResult.BytesUsed;

            // The name is read from a fixed 48-byte field. The size reported by the helper is
            // added to the offset, so with 4-byte integers a complete read normally ends at offset
            // 64.
            IVCByteResult<string> strReadRes = sharedMemoryAccess.ReadMultiByteString(nextPosition, 48);
            if (!strReadRes.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read shared memory name!");
                return res;
            }
            SharedMemoryName = strReadRes.Value;
            nextPosition += strReadRes.BytesUsed;
        
            // The returned value is the end offset, which equals the number of bytes read only
            // because reading started at 0.
            return new VCResult<ulong>(nextPosition, true);
        }

        /// <summary>
        /// Method to write members to shared memory.
        /// </summary>
        /// <param name="sharedMemoryAccess">Interface providing functionalities to read/write from/to shared memory.</param>
        /// <param name="startOffset">Start offset in shared memory.</param>
        /// <returns>
        /// Number of bytes written in  case of success,
        /// otherwise fail result.
        /// </returns>
        public IVCResult<ulong> WriteToSharedMemory(IVCShmHelper sharedMemoryAccess, ulong startOffset)
        {
            VCResult<ulong> res = new VCResult<ulong>();

            if (sharedMemoryAccess == null)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access shared memory!");
                return res;
            }

            // The returned value is the end offset, not the number of bytes written; for example,
            // a start offset of 100 with a 64-byte header returns 164.
            ulong nextPosition = startOffset;

            IVCResult<uint> writeResult = sharedMemoryAccess.Write<int>(HeaderSize, nextPosition);

            if (!writeResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't write HeaderSize!");
                return res;
            }

            nextPosition += writeResult.Value;

            writeResult = sharedMemoryAccess.Write<int>(SharedMemorySize, nextPosition);

            if (!writeResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't write HeaderSize!");
                return res;
            }

            nextPosition += writeResult.Value;


            writeResult = sharedMemoryAccess.Write<int>(HeaderVersion, nextPosition);

            if (!writeResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't write HeaderSize!");
                return res;
            }

            nextPosition += writeResult.Value;

            writeResult = sharedMemoryAccess.Write<int>(SharedMemoryState, nextPosition);

            if (!writeResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't write HeaderSize!");
                return res;
            }
            
            nextPosition += writeResult.Value;
            
            // The name fills the whole 48-byte field: cut at 48 characters and padded with zero
            // bytes, so no tail of a longer name written earlier stays behind.
            string nameField = string.IsNullOrEmpty(SharedMemoryName)
                ? SharedMemoryName
                : SharedMemoryName.PadRight(48, '\0').Substring(0, 48);
            writeResult = sharedMemoryAccess.WriteMultiByteString(nameField, nextPosition);

            if (!writeResult.Succeeded)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read shared memory name!");
                return res;
            }

            nextPosition += writeResult.Value;
            
            return new VCResult<ulong>(nextPosition, true);
        }
        #endregion

    } // class VCNcuShmHeader
} // namespace Siemens.VirtualCommisioning.Utilities
