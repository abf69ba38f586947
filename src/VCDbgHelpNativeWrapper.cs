using System;
using System.Runtime.InteropServices;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// This is a wrapper to use the dbghelp.dll (for dump creation triggered by unhandled exceptions).
    /// </summary>
    public class VCDbgHelpNativeWrapper
    {
        /// <summary>
        /// Bit flags for the dumpType parameter. They are combined with OR and cast to uint, as
        /// VCDumpCreator.GetDumpType does.
        /// </summary>
        public enum MiniDumpType : uint
        {
            /// <summary>
            /// Small dump. Includes process environment, exception, threads, modules.
            /// </summary>
            MiniDumpNormal = 0,
            /// <summary>
            /// Big dump. Includes process global memory.
            /// </summary>
            MiniDumpWithDataSegs = 0x00000001,
            /// <summary>
            /// Includes process heap.
            /// </summary>
            MiniDumpWithFullMemory = 0x00000002,
            /// <summary>
            /// Includes handles to process global memory.
            /// </summary>
            MiniDumpWithHandleData = 0x00000004,
            /// <summary>
            /// Filters stack and backing store memory down to what is needed to rebuild the stack
            /// trace.
            /// </summary>
            MiniDumpFilterMemory = 0x00000008,
            /// <summary>
            /// Scans stack and backing store memory for references to modules in the module list.
            /// </summary>
            MiniDumpScanMemory = 0x00000010,
            /// <summary>
            /// Includes modules which are unloaded since last garbage collection.
            /// </summary>
            MiniDumpWithUnloadedModules = 0x00000020,
            /// <summary>
            /// Includes pages which are accessed by process global memory but not stored in global memory, like heap page or stack page.
            /// </summary>
            MiniDumpWithIndirectlyReferencedMemory = 0x00000040,
            /// <summary>
            /// Keeps only module file names and drops their paths.
            /// </summary>
            MiniDumpFilterModulePaths = 0x00000080,
            /// <summary>
            /// Includes process and thread related data.
            /// </summary>
            MiniDumpWithProcessThreadData = 0x00000100,
            /// <summary>
            /// Scans the address space for private read/write memory to include.
            /// </summary>
            MiniDumpWithPrivateReadWriteMemory = 0x00000200,
            /// <summary>
            /// Doesnt includes all helpful information like environment strings, command line, modules.
            /// </summary>
            MiniDumpWithoutOptionalData = 0x00000400,
            /// <summary>
            /// Includes memory region information.
            /// </summary>
            MiniDumpWithFullMemoryInfo = 0x00000800,
            /// <summary>
            /// Incldues thread infomation.
            /// </summary>
            MiniDumpWithThreadInfo = 0x00001000,
            /// <summary>
            /// Includes code segment.
            /// </summary>
            MiniDumpWithCodeSegs = 0x00002000,
            /// <summary>
            /// Excludes auxiliary state.
            /// </summary>
            MiniDumpWithoutAuxiliaryState = 0x00004000,
            /// <summary>
            /// Includes all auxiliary state, like XState, MI_OP mask, etc.
            /// </summary>
            MiniDumpWithFullAuxiliaryState = 0x00008000,
            /// <summary>
            /// Includes the pages which are write-copied by thread.
            /// </summary>
            MiniDumpWithPrivateWriteCopyMemory = 0x00010000,
            /// <summary>
            /// Includes the pages that were not read successully, leaves them blank(or zero).
            /// </summary>
            MiniDumpIgnoreInaccessibleMemory = 0x00020000,

            /// <summary>
            /// Mask of every flag bit defined above, bits 0 through 17. 0x00020000 is the highest.
            /// </summary>
            MiniDumpValidTypeFlags = 0x0003ffff,
        };

        /// <summary>
        /// User defined functions
        /// </summary>
        public enum MiniDumpCallbackType : int
        {
            /// <summary>
            /// Values are positional: ModuleCallback is 0 and each member is one higher, up to
            /// SecondaryFlagsCallback at 15. Inserting or reordering members shifts every later
            /// value.
            /// </summary>
            ModuleCallback,
            ThreadCallback,
            ThreadExCallback,
            IncludeThreadCallback,
            IncludeModuleCallback,
            MemoryCallback,
            CancelCallback,
            WriteKernelMinidumpCallback,
            KernelMinidumpStatusCallback,
            RemoveMemoryCallback,
            IncludeVmRegionCallback,
            IoStartCallback,
            IoWriteAllCallback,
            IoFinishCallback,
            ReadMemoryFailureCallback,
            SecondaryFlagsCallback,
        }

        #region Dumpcreation from unhandled exception

        /// <summary>
        /// Pack 4 places ExceptionPointers right after the 4-byte ThreadId. That gives a 12-byte
        /// struct on x86 and a 16-byte struct on x64, with the pointer at offset 4.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MiniDumpExceptionInformation
        {
            /// <summary>
            /// Identifier of the thread throwing exception.
            /// </summary>
            public uint ThreadId;
            /// <summary>
            /// Point to struct PEXCEPTIONPOINTER, representing exception information.
            /// </summary>
            public IntPtr ExceptionPointers;
            /// <summary>
            /// Tell if ExceptionPointers is usable after MiniDumpWriteDump() returned.
            /// </summary>
            public int ClientPointers;
        }
        
        /// <summary>
        /// Create a minidump for debugging or crash handling through user call back.
        /// </summary>
        /// <param name="hProcess">Handle to the process whose informations will be inspected.</param>
        /// <param name="processId">Identifier represent the process.Consum by callbacks</param>
        /// <param name="hFile">The file handle to write dump .Created with CreateFileEx(). c or win32api or CreateFile(Win32).</param>
        /// <param name="dumpType">Type of minidump(small, big, with information of relocatable memory).</param>
        /// <param name="expParam">
        /// Parameter for MiniDumpWithExceptionInformation, a struct of MiniDumpExceptionInformation.
        /// If passed as NULL, the exception handler will be called instead.
        /// </param>
        /// <param name="userStreamParam">Parameter for MiniDumpWithUserStreams. It's a struct of MiniDumpUswerStreamInformation. NULL if its not required.</param>
        /// <param name="cb">Callback to handle aditional monitoring data.</param>
        /// <returns>Success:ture,Faild:false.</returns>
        [DllImport("dbghelp.dll", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool MiniDumpWriteDump(
        IntPtr hProcess,
        uint processId,
        IntPtr hFile,
        uint dumpType,
        ref MiniDumpExceptionInformation expParam,
        IntPtr userStreamParam,
        IntPtr cb);
        #endregion

         #region Dumpcreation through Callback

        /// <summary>
        /// Callback struct for MiniDumpWriteDump.
        /// It is equal with _MINIDUMP_THREAD_INFO.
        /// Native struct whose pointer is passed as CallbackParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_THREAD_CALLBACK
        {
            /// <summary>
            /// Thread identifier.
            /// </summary>
            public uint ThreadId;

            /// <summary>
            /// Win32 Thread Handle.
            /// </summary>
            public IntPtr ThreadHandle;

            /// <summary>
            /// Context Data.
            /// </summary>
            public IntPtr Context;

            /// <summary>
            /// Context Size.
            /// </summary>
            public uint SizeOfContext;

            /// <summary>
            /// Top of the Stack.
            /// </summary>
            public ulong StackBase;

            /// <summary>
            /// End of the Stack.
            /// </summary>
            public ulong StackEnd;
        }

        /// <summary>
        /// Callback struct for MiniDumpWriteDump.
        /// It is equal with _MINIDUMP_THREAD_INFO.
        /// Native struct whose pointer is passed as CallbackParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_THREAD_EX_CALLBACK
        {
            /// <summary>
            /// Thread identifier.
            /// </summary>
            public uint ThreadId;

            /// <summary>
            /// Win32 Thread Handle.
            /// </summary>
            public IntPtr ThreadHandle;

            /// <summary>
            /// Context Data.
            /// </summary>
            public IntPtr Context;

            /// <summary>
            /// Context Size.
            /// </summary>
            public uint SizeOfContext;

            /// <summary>
            /// Top of the Stack.
            /// </summary>
            public ulong StackBase;

            /// <summary>
            /// End of the Stack.
            /// </summary>
            public ulong StackEnd;

            /// <summary>
            /// Top of the BackingStore.
            /// </summary>
            public ulong BackingStoreBase;

            /// <summary>
            /// End of the BackingStore.
            /// </summary>
            public ulong BackingStoreEnd;
        }

        /// <summary>
        /// Callback struct for MiniDumpWriteDump.
        /// It is equal with _MINIDUMP_MODULE_INFO.
        /// Native struct whose pointer is passed as CallbackParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_MODULE_CALLBACK
        {
            /// <summary>
            /// DLL Full Path.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string FullPath;

            /// <summary>
            /// DLL Base Image.
            /// </summary>
            public ulong BaseOfImage;

            /// <summary>
            /// DLL Image Size.
            /// </summary>
            public uint SizeOfImage;

            /// <summary>
            /// DLL Check Sum.
            /// </summary>
            public uint CheckSum;

            /// <summary>
            /// DLL Time Date Stamp.
            /// </summary>
            public uint TimeDateStamp;

            /// <summary>
            /// VersionInfo, the native VS_FIXEDFILEINFO held inline (13 DWORDs).
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
            public uint[] VersionInfo;

            /// <summary>
            /// CV.
            /// </summary>
            public IntPtr CvRecord;

            /// <summary>
            /// Size of CV Data.
            /// </summary>
            public uint SizeOfCvRecord;

            /// <summary>
            /// Misc.
            /// </summary>
            public IntPtr MiscRecord;

            /// <summary>
            /// Size of Misc Data.
            /// </summary>
            public uint SizeOfMiscRecord;
        }

        /// <summary>
        /// Callback struct for MiniDumpWriteDump.
        /// Native struct for the pointer included in the callback param.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_INCLUDE_THREAD_CALLBACK
        {
            /// <summary>
            /// Thread identifier.
            /// </summary>
            public uint ThreadId;
        }

        /// <summary>
        /// Callback struct for MiniDumpWriteDump.
        /// It is equal with _MINIDUMP_MODULE_INFO.
        /// Native struct whose pointer is passed as CallbackParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_INCLUDE_MODULE_CALLBACK
        {
            /// <summary>
            /// DLL Base Image.
            /// </summary>
            public ulong BaseOfImage;
        }

        /// <summary>
        /// This struct represents a memory information structure used by the VM region to return memory information about the target process using the <see cref="MiniDumpWriteDump"/> function.
        /// </summary>
        /// <seealso cref="MINIDUMP_CALLBACK_OUTPUT_VMREGION"/>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_CALLBACK_OUTPUT_MEMINFO
        {
            /// <summary>
            /// The base address of the region of pages.
            /// </summary>
            public ulong BaseAddress;
            /// <summary>
            /// A pointer to the base address of a range of pages allocated by the VirtualAlloc function. The page pointed to by the BaseAddress member is contained within this allocation range.
            /// </summary>
            public ulong AllocationBase;
            /// <summary>
            /// The memory protection option when the region was initially allocated. This member can be one of the memory protection options, along with PAGE_GUARD or PAGE_NOCACHE, if they are set.
            /// </summary>
            public uint AllocationProtect;
            /// <summary>
            /// Reserved padding field. Unused.
            /// </summary>
            public uint _alignment1;
            /// <summary>
            /// The size of the region beginning at the base address in which all pages have identical attributes, in bytes.
            /// </summary>
            public ulong RegionSize;
            /// <summary>
            /// The state of the pages in the region.
            /// </summary>
            public uint State;
            /// <summary>
            /// The access protection of the pages in the region.
            /// </summary>
            public uint Protect;
            /// <summary>
            /// The type of pages in the region.
            /// </summary>
            public uint Type;
            /// <summary>
            /// Reserved padding field. Unused.
            /// </summary>
            public uint _alignment2;
        }

        /// <summary>
        /// This struct represents the structure used by the VM region to return a memory region VM information using the <see cref="MiniDumpWriteDump"/> function.
        /// </summary>
        /// <seealso cref="MINIDUMP_CALLBACK_OUTPUT_MEMINFO"/>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_CALLBACK_OUTPUT_VMREGION
        {
            /// <summary>
            /// This contains the memory information for the memory region that will be written to the minidump.
            /// </summary>
            public MINIDUMP_CALLBACK_OUTPUT_MEMINFO VmRegion;
            /// <summary>
            /// If this is TRUE, then the memory region will be written to the minidump. If this is FALSE, then the VM region will be skipped. The default value is TRUE.
            /// </summary>
            public bool Continue;
        }

        /// <summary>
        /// This struct represents the structure used by the Memory Callback to return information about the memory block that was read using the <see cref="MiniDumpWriteDump"/> function
        /// </summary>
        /// <seealso cref="MINIDUMP_CALLBACK_OUTPUT_UNION"/>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_CALLBACK_OUTPUT_MEMDESC
        {
            /// <summary>
            /// This is the base address of the memory block that will be written to the minidump.
            /// </summary>
            public ulong MemoryBase;
            /// <summary>
            /// This is the size of this memory block that will be written to the minidump.
            /// </summary>
            public uint MemorySize;
        }

        /// <summary>
        /// This struct represents the struct used by the Cancel Callback to return a boolean value inidicating whether the writing of the dump should be cancelled, and whether the cancel status should be checked prior to initiating the memory capture or image write.
        /// </summary>
        /// <seealso cref="MiniDumpWriteDump"/>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_CALLBACK_OUTPUT_CANCEL
        {
            /// <summary>
            /// If this value is TRUE, the dump should be cancelled.
            /// </summary>
            public bool CheckCancel;
            /// <summary>
            /// If you set CheckCancel to TRUE indicating that the cancel status was checked and Cancel to TRUE, then the dump will be cancelled. When cancelling in a read memory failure callback which occurred while moderating another callback, all output except the union is ignored. Use the MiniDumpWriteDump return value to determine if the dump was cancelled or successfully completed.
            /// </summary>
            public bool Cancel;
        }

        /// <summary>
        /// This struct represents the output data returned by the various callback methods using the <see cref="MiniDumpWriteDump"/> function.
        /// </summary>
        /// <seealso cref="MINIDUMP_CALLBACK_OUTPUT_MEMDESC"/>
        /// <seealso cref="MINIDUMP_CALLBACK_OUTPUT_CANCEL"/>
        [StructLayout(LayoutKind.Explicit)]
        public struct MINIDUMP_CALLBACK_OUTPUT_UNION
        {

            /// <summary>
            /// All members share offset 0, so writing one overwrites the others. Only the member
            /// matching the current callback type is meaningful. All are value types, as
            /// overlapping fields require.
            /// </summary>
            [FieldOffset(0)]
            public uint ModuleWriteFlags;
            /// <summary>
            /// Same bytes as ModuleWriteFlags, read for thread callbacks.
            /// </summary>
            [FieldOffset(0)]
            public uint ThreadWriteFlags;
            /// <summary>
            /// Same bytes again, used for SecondaryFlagsCallback.
            /// </summary>
            [FieldOffset(0)]
            public uint SecondaryFlags;
            /// <summary>
            /// Memory block description. It spans 12 bytes under its Pack 4 layout, the widest
            /// member here.
            /// </summary>
            [FieldOffset(0)]
            public MINIDUMP_CALLBACK_OUTPUT_MEMDESC MemInfo;
            /// <summary>
            /// Two bools, each marshaled as a 4-byte native BOOL by default.
            /// </summary>
            [FieldOffset(0)]
            public MINIDUMP_CALLBACK_OUTPUT_CANCEL CancelInfo;
            /// <summary>
            /// Pointer-sized, so it covers 4 bytes on x86 and 8 bytes on x64.
            /// </summary>
            [FieldOffset(0)]
            public IntPtr Handle;
        }

        /// <summary>
        /// Represents the output struct populated by the callback routine if it sets the status member to true.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_CALLBACK_OUTPUT
        {
            /// <summary>
            /// Contains the data returned by the calltack routine is it set the Status member to TRUE.
            /// </summary>
            public MINIDUMP_CALLBACK_OUTPUT_UNION _union;
            /// <summary>
            /// This is the handle obtained from calls to CreateFile when a file needs to be opened for I/O.
            /// </summary>
            public IntPtr Handle;
            /// <summary>
            /// Contains memory information for memory regions when the CallbackRoutine parameter points to a function of type MINIDUMP_CALLBACK_ROUTINE.
            /// </summary>
            public MINIDUMP_CALLBACK_OUTPUT_VMREGION vm_region_struct;
            /// <summary>
            /// The status of the read. The MINIDUMP_CALLBACK_INPUT member indicates which type of operation failed. If Status is zero, the exception should be ignored. If Status is MINIDUMP_SEVERITY_ERROR, then MiniDumpWriteDump ends and returns FALSE. Otherwise, the value is treated as an exception code and MiniDumpWriteDump checks to see if any filters exist. Any retry or adjusted size is retried once per application read failure callback.
            /// </summary>
            public uint Status;
        }

        /// <summary>
        /// Contains the callback information for the <see cref="MiniDumpWriteDump"/> function.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_CALLBACK_INFORMATION
        {
            /// <summary>
            /// A pointer to a user-defined callback function.
            /// </summary>
            public IntPtr CallbackRoutine;
            /// <summary>
            /// A pointer to the AddMinidumpCallbackParamData function.
            /// </summary>
            public IntPtr CallbackParam;
        }


        #endregion


    }
}
