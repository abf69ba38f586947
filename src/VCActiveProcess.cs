using System.Globalization;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
	/// <summary>
	/// Container class for basic process information.
	/// </summary>
	public class VCActiveProcess : IVCActiveProcess
	{
		#region Constructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public VCActiveProcess()
		{
			// Zero marks a process created without an ID, and both names stay null.
			Pid = 0;
		}

		/// <summary>
		/// Constructor containing necessary information about the process
		/// </summary>
		/// <param name="pid">The unique id of the process.</param>
		public VCActiveProcess(int pid)
		{
			Pid = pid;
		}

		/// <summary>
		/// Constructor containing necessary information about the process
		/// </summary>
		/// <param name="pid">The unique id of the process.</param>
		/// <param name="moduleName">Name of the target module to be loaded</param>
		/// <param name="fileName">File name of the main module.</param>
		public VCActiveProcess(int pid, string moduleName, string fileName) : this(pid)
		{
			ModuleName = moduleName;
			FileName = fileName;
		}

		#endregion

		public override string ToString()
		{
			// The invariant culture keeps this text the same under any culture, and a null name
			// prints as an empty string.
			return string.Format(CultureInfo.InvariantCulture, "VCActiveProcess: Pid={0}, ModuleName={1}, FileName={2}", Pid, ModuleName, FileName);
		}

		#region Properties

		/// <summary>
		/// Unique ID of this process.
		/// </summary>
		public int Pid { get; private set; }

		/// <summary>
		/// Name of the target module to be loaded.
		/// </summary>
		public string ModuleName { get; private set; }


		/// <summary>
		/// File name of the main module.
		/// </summary>
		public string FileName { get; private set; }

		#endregion
	}
}
