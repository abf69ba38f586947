/*
 * Writes a minidump of the current process to a timestamped .dmp file. CreateDump builds the file
 * name, opens the file, and passes the current thread's exception pointers with a fixed
 * combination of dump flags to MiniDumpWriteDump. GetDumpFileName returns the path of the most
 * recent attempt, or null before the first call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCDumpCreator
    {
        #region Member variables

        private string m_sDumpFileName;

        #endregion

        #region Public Functions

        public VCDumpCreator()
        {
        }

        /// <summary>
        /// This function is used to build the dump with exception information.
        /// </summary>
        /// <param name="sDumpPath">Dump directory path</param>
        /// <param name="sFileNamePreFix">Dmp file name prex</param>
        public bool CreateDump(string sDumpPath, string sFileNamePreFix)
        {
            PrepareFullFilePath(sDumpPath, sFileNamePreFix);

            // FileMode.Create replaces an existing file of the same name, which happens when the
            // same prefix is used twice within one second. A missing directory or denied access
            // surfaces as an exception from FileStream, not as a false return.
            FileStream hFile = new FileStream(m_sDumpFileName, FileMode.Create, FileAccess.Write, FileShare.None);

            VCDbgHelpNativeWrapper.MiniDumpExceptionInformation exceptionInfo = this.GetExceptionInformation();

            // The raw handle is borrowed from the FileStream, so the stream must stay open until
            // the native call returns; it is closed only afterwards.
            bool bReturnValue = VCDbgHelpNativeWrapper.MiniDumpWriteDump(
                VCWin32NativeDllWrapper.GetCurrentProcess(),
                VCWin32NativeDllWrapper.GetCurrentProcessId(),
                hFile.SafeFileHandle.DangerousGetHandle(),
                GetDumpType(), ref exceptionInfo, IntPtr.Zero, IntPtr.Zero);
            hFile.Close();

            return bReturnValue;
        }

        public string GetDumpFileName()
        {
            return m_sDumpFileName;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Private function file path.
        /// </summary>
        /// <param name="sDumpPath">Dump directory path</param>
        /// <param name="sFileNamePreFix">Dmp file name prefix</param>
        private void PrepareFullFilePath(string sDumpPath, string sFileNamePreFix)
        {
            // For example, prefix "App_" gives App_ followed by the 14-digit stamp yyyyMMddHHmmss
            // and .dmp, placed inside sDumpPath.
            m_sDumpFileName = Path.Combine(sDumpPath, sFileNamePreFix + DateTime.Now.ToString("yyyyMMddHHmmss") + ".dmp");
        }

        /// <summary>
        /// Private function for dump type setting.
        /// </summary>
        private uint GetDumpType()
        {
            return (uint)VCDbgHelpNativeWrapper.MiniDumpType.MiniDumpWithDataSegs |
                (uint)VCDbgHelpNativeWrapper.MiniDumpType.MiniDumpScanMemory |
                (uint)VCDbgHelpNativeWrapper.MiniDumpType.MiniDumpWithIndirectlyReferencedMemory |
                (uint)VCDbgHelpNativeWrapper.MiniDumpType.MiniDumpWithProcessThreadData |
                (uint)VCDbgHelpNativeWrapper.MiniDumpType.MiniDumpWithFullMemoryInfo |
                (uint)VCDbgHelpNativeWrapper.MiniDumpType.MiniDumpWithThreadInfo |
                (uint)VCDbgHelpNativeWrapper.MiniDumpType.MiniDumpWithCodeSegs |
                (uint)VCDbgHelpNativeWrapper.MiniDumpType.MiniDumpWithFullAuxiliaryState |
                    (uint)VCDbgHelpNativeWrapper.MiniDumpType.MiniDumpIgnoreInaccessibleMemory;
        }

        /// <summary>
        /// Application exception information
        /// </summary>
        private VCDbgHelpNativeWrapper.MiniDumpExceptionInformation GetExceptionInformation()
        {
            // Marshal.GetExceptionPointers yields a non-zero pointer only while an exception is
            // being handled on this thread. ClientPointers 0 marks the pointers as belonging to
            // the calling process, which is the process being dumped.
            return new VCDbgHelpNativeWrapper.MiniDumpExceptionInformation()
            {
                ThreadId = VCWin32NativeDllWrapper.GetCurrentThreadId(),
                ClientPointers = 0,
                ExceptionPointers = Marshal.GetExceptionPointers()
            };
        }
        #endregion
    }
}
