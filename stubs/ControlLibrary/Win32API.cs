// Replacement for the maker's ControlLibrary (not to be had): the Win32 calls that the program
// makes, through user32 by P/Invoke.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ControlLibrary
{
	public enum DPI_AWARENESS_CONTEXT
	{
		DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = -4,
	}

	/// <summary>
	/// Win32's WINDOWPLACEMENT, kept in Setting.xml as its fields separated by commas.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct WINDOWPLACEMENT
	{
		public int length;
		public int flags;
		public int showCmd;
		public int ptMinPosition_x;
		public int ptMinPosition_y;
		public int ptMaxPosition_x;
		public int ptMaxPosition_y;
		public int rcNormalPosition_left;
		public int rcNormalPosition_top;
		public int rcNormalPosition_right;
		public int rcNormalPosition_bottom;

		const int FieldCount = 11;

		// Empty or unreadable text gives an empty placement.
		public static WINDOWPLACEMENT CreateFromCsv(string? csv)
		{
			var parts = (csv ?? string.Empty).Split(',');
			var v = new int[FieldCount];
			if (parts.Length != FieldCount)
				return new WINDOWPLACEMENT();
			for (int i = 0; i < FieldCount; i++)
			{
				if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out v[i]))
					return new WINDOWPLACEMENT();
			}
			return new WINDOWPLACEMENT
			{
				length = v[0], flags = v[1], showCmd = v[2],
				ptMinPosition_x = v[3], ptMinPosition_y = v[4], ptMaxPosition_x = v[5], ptMaxPosition_y = v[6],
				rcNormalPosition_left = v[7], rcNormalPosition_top = v[8], rcNormalPosition_right = v[9], rcNormalPosition_bottom = v[10],
			};
		}

		public bool IsEmpty() => rcNormalPosition_right <= rcNormalPosition_left || rcNormalPosition_bottom <= rcNormalPosition_top;

		// Moves the normal rectangle to x, y, keeping its size.
		public void Move(int x, int y)
		{
			rcNormalPosition_right += x - rcNormalPosition_left;
			rcNormalPosition_bottom += y - rcNormalPosition_top;
			rcNormalPosition_left = x;
			rcNormalPosition_top = y;
		}

		public string ToCsvString() => string.Join(",", new[] { length, flags, showCmd, ptMinPosition_x, ptMinPosition_y, ptMaxPosition_x, ptMaxPosition_y,
			rcNormalPosition_left, rcNormalPosition_top, rcNormalPosition_right, rcNormalPosition_bottom }.Select(n => n.ToString(CultureInfo.InvariantCulture)));
	}

	public static class Win32API
	{
		public const int WM_NCHITTEST = 0x0084;
		public const int HTLEFT = 10;
		public const int HTRIGHT = 11;
		public const int HTTOP = 12;
		public const int HTTOPLEFT = 13;
		public const int HTTOPRIGHT = 14;
		public const int HTBOTTOM = 15;
		public const int HTBOTTOMLEFT = 16;
		public const int HTBOTTOMRIGHT = 17;

		const int SW_HIDE = 0;
		const int SW_SHOWNOACTIVATE = 4;

		[DllImport("user32.dll", EntryPoint = "SetProcessDpiAwarenessContext", SetLastError = true)]
		static extern bool SetProcessDpiAwarenessContext(nint value);

		public static bool SetProcessDpiAwarenessContext(DPI_AWARENESS_CONTEXT value) => SetProcessDpiAwarenessContext((nint)value);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool AddClipboardFormatListener(IntPtr hwnd);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool SetWindowPos(IntPtr hWnd, nint hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

		[DllImport("user32.dll", SetLastError = true)]
		static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll", SetLastError = true)]
		static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

		// The window's placement as CreateFromCsv reads it.
		public static string GetWindowPosition(IntPtr hwnd)
		{
			var wp = new WINDOWPLACEMENT { length = Marshal.SizeOf<WINDOWPLACEMENT>() };
			return GetWindowPlacement(hwnd, ref wp) ? wp.ToCsvString() : string.Empty;
		}

		// Applies a saved placement; with onlyMove the window keeps its own size.
		public static void SetWindowPosition(string csv, Window window, bool onlyMove = false)
		{
			var wp = WINDOWPLACEMENT.CreateFromCsv(csv);
			if (wp.IsEmpty())
				return;
			IntPtr hwnd = new WindowInteropHelper(window).Handle;
			if (onlyMove)
			{
				var own = WINDOWPLACEMENT.CreateFromCsv(GetWindowPosition(hwnd));
				own.Move(wp.rcNormalPosition_left, wp.rcNormalPosition_top);
				wp = own;
			}
			wp.length = Marshal.SizeOf<WINDOWPLACEMENT>();
			wp.flags = 0;
			// The callers place a window before it is shown; showing is left to WPF.
			wp.showCmd = window.IsVisible ? SW_SHOWNOACTIVATE : SW_HIDE;
			SetWindowPlacement(hwnd, ref wp);
		}

		// Stand-in: the original adds its own items to the system menu; here the message is left
		// to the window.
		public static void SystemMenu(Window? window, int msg, IntPtr wParam, ref bool handled)
		{
		}
	}
}
