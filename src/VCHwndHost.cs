#region Using Directives

using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;

#endregion

namespace Siemens.VirtualCommisioning.Utilities
{
	/// <summary>
	/// Wrapper class for embedding a WIN32 window inside WPF
	/// </summary>
	public class VCHwndHost : HwndHost
	{
		#region Fields

		/// <summary>
		/// The brush is shared by all instances, created once in the static constructor and
		/// returned for control-color messages.
		/// </summary>
		private static IntPtr s_bgBrush;
		private VCWin32NativeDllWrapper.Win32WndProc m_customWndProc;
		private IntPtr m_oldWndProc = IntPtr.Zero;
		private int m_nHeight;
		private IntPtr m_hwndHost;
		private int m_nWidth;

		#endregion

		#region Constructor

		static VCHwndHost()
		{
			// FromArgb(0x494949) has zero alpha, which ToWin32 drops, keeping only the colour
			// bytes, so the brush is gray with red, green and blue each 0x49.
			s_bgBrush = VCWin32NativeDllWrapper.CreateSolidBrush((uint)System.Drawing.ColorTranslator.ToWin32(Color.FromArgb(0x494949)));
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public VCHwndHost()
		{ }

		#endregion

		#region Properties

		/// <summary>
		/// Handle reference of the inner window
		/// </summary>
		public IntPtr HostHwnd
		{
			get { return m_hwndHost; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Resize the inner window
		/// </summary>
		/// <param name="nWidth">Window's width</param>
		/// <param name="nHeight">Window's height</param>
		public void ResizeWindow(int nWidth, int nHeight)
		{
			// SWP_NOMOVE | SWP_NOZORDER
			VCWin32NativeDllWrapper.SetWindowPos(m_hwndHost, IntPtr.Zero, 0, 0, nWidth, nHeight, 6);
		}

		/// <summary>
		/// Override comes from HwndHost
		/// </summary>
		/// <param name="hwndParent">Handle of the parent window</param>
		/// <returns>Handle of the inner window</returns>
		protected override HandleRef BuildWindowCore(HandleRef hwndParent)
		{
			// Create the inner window (WS_CHILD | WS_VISIBLE | WS_CLIPSIBLINGS | WS_CLIPCHILDREN)
			int windowStyles = 0x56000000;
			m_hwndHost = VCWin32NativeDllWrapper.CreateWindowEx(0, "Static", this.Name, windowStyles, 0, 0, m_nWidth, m_nHeight, hwndParent.Handle, new IntPtr(2), IntPtr.Zero, 0);
			// The parent, not the inner window, is subclassed, since it receives the control-color
			// messages of its static child. The delegate is kept in a field because only its
			// native pointer is handed to Windows, and without the field the collector could free
			// it while the parent still calls it.
			m_customWndProc = CustomWndProc;
			m_oldWndProc = VCWin32NativeDllWrapper.SetWindowLong(VCWin32NativeDllWrapper.GetParent(m_hwndHost), VCWin32NativeDllWrapper.GWL_WNDPROC, m_customWndProc);

			return new HandleRef(this, m_hwndHost);
		}

		/// <summary>
		/// Override comes from HwndHost
		/// </summary>
		/// <param name="hwnd">Handle of the inner window</param>
		protected override void DestroyWindowCore(HandleRef hwnd)
		{
			// The parent gets its own window procedure back, so it no longer calls this host's
			// delegate once the host is gone.
			if (m_oldWndProc != IntPtr.Zero)
			{
				VCWin32NativeDllWrapper.SetWindowLong(VCWin32NativeDllWrapper.GetParent(hwnd.Handle), VCWin32NativeDllWrapper.GWL_WNDPROC, m_oldWndProc);
			}
			VCWin32NativeDllWrapper.DestroyWindow(hwnd.Handle);
		}

		private IntPtr CustomWndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
		{
			IntPtr wndProcRes = IntPtr.Zero;

			// WM_CTLCOLOREDIT or WM_CTLCOLORSTATIC
			if (msg == 0x0133 || msg == 0x0138)
			{
				wndProcRes = s_bgBrush;
			}
			else
			{
				// All other messages go to the parent's previous window procedure.
				wndProcRes = VCWin32NativeDllWrapper.CallWindowProc(m_oldWndProc, hWnd, msg, wParam, lParam);
			}

			return wndProcRes;
		}
		#endregion
	}
}
