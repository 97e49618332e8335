/*
 * Lets the user pick a display font, previewing each choice at once and undoing it unless OK is
 * pressed. Each FontChanged from the list writes the new family into the shared settings and
 * raises FFamily, so bound text updates live. Closing with no DialogResult (Escape or the close
 * button) writes the name captured at construction back. OK sets DialogResult to true, which ends
 * the modal dialog and keeps the last choice. A window hook handles theme changes and hit-testing
 * for the borderless frame.
 */
using ControlLibrary;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Translate
{
	public partial class SetFontDlg : Window
	{
		/// <summary>
		/// Snapshot of the setting taken when the dialog is built. It is the value restored on
		/// cancel, so it must not follow later list changes.
		/// </summary>
		public string fontName = Translate.Properties.Settings.Default.FontName;
		private IntPtr Handle => new WindowInteropHelper(this).Handle;

		private ColorTheme _Theme = new ColorTheme();

		public SetFontDlg()
		{
			InitializeComponent();
			Loaded += SetFontDlg_Loaded;
			MouseLeftButtonDown += (s, e) => { DragMove(); };
			okButton.DataContext = new { Image = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/OKcheck.png"))};
			Closing += (s, e) => {
				// Setting DialogResult in OKButton_Click both closes the modal dialog and gives it
				// a value, so only the cancel paths reach this restore.
				if(!this.DialogResult.HasValue)
				{
					Translate.Properties.Settings.Default.FontName = fontName;
					var font = fontList.DataContext as FontFamilyViewModel;
					// A saved FontName that no entry of FontList has, a font not installed here, is
					// kept as a family of that name.
					Translate.Properties.Settings.Default.FFamily = font.FontList.FirstOrDefault(x=> fontName == x.Source) ?? new System.Windows.Media.FontFamily(fontName);
					Translate.Properties.Settings.Default.OnPropertyChanged("FFamily");
				}
			};
		}

		private void SetFontDlg_Loaded(object sender, RoutedEventArgs e)
		{
			_Theme.Setup(null);
			// The hook needs the window handle, which exists by Loaded but not yet in the
			// constructor.
			HwndSource.FromHwnd(Handle).AddHook(WndProc);
			
			fontList.FirstSelect(fontName);
			fontList.ChangeTheme(_Theme.DarkMode);
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			Win32API.SystemMenu(null, msg, wParam,ref handled); 

			if(_Theme.CheckTheme(this, msg, lParam))
			{
				fontList.ChangeTheme(_Theme.DarkMode);
				handled = true;
			}
			if(Win32API.WM_NCHITTEST != msg)
			{
				return IntPtr.Zero;
			}
			handled = true; // 処理済み
			// lParam packs screen x in the low 16 bits and y in the high 16 bits. The short casts
			// keep coordinates negative on monitors left of or above the primary one.
			var pos = new Point((short)((long)lParam), (short)((long)lParam >> 16));
			var pt = this.PointFromScreen(pos);
			var resizeFrameHorizontalBorderHeight = SystemParameters.ResizeFrameHorizontalBorderHeight;
			var resizeFrameVerticalBorderWidth = SystemParameters.ResizeFrameVerticalBorderWidth;
			var shadowSize = 2;
			// The first match wins. A strip just below the top 2 pixels sizes from the top, and
			// the bottom band sizes from the bottom. The top 2 pixels return 2, and every other
			// point returns 1, so this dialog resizes only vertically.
			if(new Rect(0,shadowSize, this.Width,resizeFrameVerticalBorderWidth).Contains(pt))
			{
				return (IntPtr)Win32API.HTTOP;
			}
			if(new Rect(0, this.Height - resizeFrameHorizontalBorderHeight, this.Width,resizeFrameHorizontalBorderHeight).Contains(pt))
			{
				return (IntPtr)Win32API.HTBOTTOM;
			}
			if(new Rect(0,0,this.Width,shadowSize).Contains(pt))
			{
				return (IntPtr)2;
			}

			return (IntPtr)1;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if(Key.Escape == e.Key)
			{
				this.Close();
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		private void list_FontChanged(object sender, FontChangedEventArgs e)
		{
			Translate.Properties.Settings.Default.FontName = e.FF.Source;
			Translate.Properties.Settings.Default.FFamily = e.FF;
			Translate.Properties.Settings.Default.OnPropertyChanged("FFamily");
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
    }
}
