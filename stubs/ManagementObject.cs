// Stand-in of System.Management's ManagementObject and ManagementException for the one object
// path the library builds, "Win32_Process.Handle=N". Mono does not implement System.Management
// and there is no WMI here, so the properties are read from Linux's /proc/N.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObject : IDisposable
    {
        private const string ProcessPathPrefix = "Win32_Process.Handle=";
        private readonly string _path;

        public ManagementObject(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Reads "Name", "ExecutablePath" or "ThreadCount" (a uint) of the process. A process that
        /// does not exist, or another property, throws ManagementException, as WMI does; a path
        /// that can't be read gives null.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                int pid;
                if (_path == null || !_path.StartsWith(ProcessPathPrefix, StringComparison.Ordinal)
                    || !int.TryParse(_path.Substring(ProcessPathPrefix.Length), out pid)
                    || !Directory.Exists("/proc/" + pid))
                {
                    throw new ManagementException("Not found");
                }

                switch (propertyName)
                {
                    case "Name":
                        string exe = ReadExecutablePath(pid);
                        return exe == null ? null : Path.GetFileName(exe);
                    case "ExecutablePath":
                        return ReadExecutablePath(pid);
                    case "ThreadCount":
                        string line = ReadStatus(pid).FirstOrDefault(l => l.StartsWith("Threads:", StringComparison.Ordinal));
                        return line == null ? (object)null : uint.Parse(line.Substring("Threads:".Length).Trim());
                    default:
                        throw new ManagementException("Not found");
                }
            }
        }

        public void Dispose()
        {
        }

        private static string[] ReadStatus(int pid)
        {
            try
            {
                return File.ReadAllLines("/proc/" + pid + "/status");
            }
            catch (IOException)
            {
                throw new ManagementException("Not found");
            }
        }

        private static string ReadExecutablePath(int pid)
        {
            var buffer = new byte[4096];
            int length = readlink("/proc/" + pid + "/exe", buffer, buffer.Length);
            return length <= 0 ? null : Encoding.UTF8.GetString(buffer, 0, length);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int bufferSize);
    }
}
