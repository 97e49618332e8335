// Replacement for the maker's ControlLibrary (not to be had): Windows' light or dark app theme.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32;

namespace ControlLibrary
{
	public class ColorTheme
	{
		const int WM_SETTINGCHANGE = 0x001A;
		const string Personalize = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

		public bool DarkMode { get; private set; }

		// Reads the theme. The flags are the original's choices for theming the window frame and
		// menus, which this replacement leaves to Windows.
		public void Setup(Window? window, bool menu = false, bool frame = true, bool dialog = false)
		{
			DarkMode = ReadDarkMode();
		}

		// True when Windows says its colour set changed, after reading the theme again.
		public bool CheckTheme(Window window, int msg, IntPtr lParam, bool dialog = false)
		{
			if (msg != WM_SETTINGCHANGE || lParam == IntPtr.Zero || Marshal.PtrToStringUni(lParam) != "ImmersiveColorSet")
				return false;
			DarkMode = ReadDarkMode();
			return true;
		}

		static bool ReadDarkMode()
		{
			using var key = Registry.CurrentUser.OpenSubKey(Personalize);
			return key?.GetValue("AppsUseLightTheme") is int light && light == 0;
		}

		// Stand-ins: the original hooks a system DLL to theme native menus.
		public static void DllHook(bool menu, bool dark)
		{
		}

		public static void DllFree()
		{
		}
	}
}
