#region Using Directives

using System.Diagnostics.CodeAnalysis;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;

#endregion

namespace Siemens.VirtualCommisioning.Utilities
{
	/// <summary>
	/// Provides basic conversion methods for <see cref="IVMxOADictionaryRecordV1"/>.
	/// </summary>
	public static class VMxIOOAConverter
	{
		#region Public Methods

		/// <summary>
		/// Converts given <see cref="IVMxOADictionaryRecordV1"/> to <see cref="VMxIOOAElementIdentity"/>.
		/// </summary>
		/// <param name="value">Source value.</param>
		/// <returns>Converted element identity.</returns>
		[SuppressMessage("ReSharper", "TooWideLocalVariableScope", Justification = "Hook in for debugging.")]
		public static VMxIOOAElementIdentity ToElementIdentity(this IVMxOADictionaryRecordV1 value)
		{
			// A null record gives a null identity instead of an exception, so callers must check
			// what they get back.
			if (value == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid source to convert!");
				return null;
			}

			// CatalogName comes from the component the record belongs to, and SymbolName from the
			// record's Name.
			VMxIOOAElementIdentity elementIdentity = new VMxIOOAElementIdentity
			{
				CatalogName = value.ComponentNameThisRecordBelongsTo,
				ID = value.ID,
				SymbolName = value.Name
			};

			return elementIdentity;
		}

		#endregion
	}
}
