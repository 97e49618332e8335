// Replacement for the AdvancedMouse library (not served): the cursor's screen position.
using System.Runtime.InteropServices;
using System.Windows;

namespace AdvancedMouse
{
	public static class MouseControling
	{
		[StructLayout(LayoutKind.Sequential)]
		struct POINT
		{
			public int X;
			public int Y;
		}

		[DllImport("user32.dll")]
		static extern bool GetCursorPos(out POINT point);

		// In device pixels, as the window placement uses them.
		public static Point GetPosition
		{
			get
			{
				GetCursorPos(out POINT p);
				return new Point(p.X, p.Y);
			}
		}
	}
}
