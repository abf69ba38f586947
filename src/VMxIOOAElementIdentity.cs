/*
 * Holds one element's catalog name, symbol name and numeric ID, as filled in by ToElementIdentity
 * from a dictionary record.
 */
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
	public class VMxIOOAElementIdentity : IVMxIOOAElementIdentity
	{
		#region Properties

		public string CatalogName { get; set; }
		public string SymbolName { get; set; }
		/// <summary>
		/// InsertJob passes this ID to the job list, while value reads and writes use CatalogName
		/// and SymbolName instead.
		/// </summary>
		public uint ID { get; set; }

		#endregion
	}
}
