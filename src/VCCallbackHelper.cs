#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace Siemens.VirtualCommisioning.Utilities
{
	/// <summary>
	/// Helper class to create native callback functions and forward them to unmanaged functions.
	/// </summary>
	public class VCCallbackHelper
	{
		#region Fields

		private GCHandle _fctCallbackGCH;
		private IntPtr _fctCallbackIntPtr;
		private Delegate _fctCallbackFunc;

		#endregion

		#region Constructor

		/// <summary>
		/// Get or set callback function delegate.
		/// </summary>
		/// <param name="callbackFunc">Callback function delegate</param>
		public VCCallbackHelper(Delegate callbackFunc)
		{
			_fctCallbackFunc = callbackFunc;

			// Create handle of the callback function
			_fctCallbackGCH = GCHandle.Alloc(_fctCallbackFunc);

			// Get function pointer of the callback function
			_fctCallbackIntPtr = Marshal.GetFunctionPointerForDelegate(_fctCallbackFunc);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Get callback adress (function pointer).
		/// </summary>
		public IntPtr GetCallbackAdress()
		{
			return _fctCallbackIntPtr;
		}

		#endregion
	}
}
