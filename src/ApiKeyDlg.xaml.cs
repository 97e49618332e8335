/*
 * Edits the key and registration date for one translation service, DeepL when the constructor flag
 * is true and Google otherwise, prefilled from Settings. After ShowDialog returns true, the caller
 * reads ApiKey and RegDay. OK trims the key and closes with a true result. The date picker
 * rewrites RegDay whenever its selection changes. On load, the theme is applied and a window hook
 * passes system-menu and theme messages to the shared library helpers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ControlLibrary;
using Translate.Properties;

namespace Translate
{
	/// <summary>
	/// APIKey入力ダイアログ
	/// </summary>
	public partial class ApiKeyDlg : Window
	{
		private nint Handle => new System.Windows.Interop.WindowInteropHelper(this).Handle;

		public string ApiKey { get; private set; }
		public string RegDay { get; private set; }

		private ColorTheme _Theme = new();

		public ApiKeyDlg(bool deepL)
		{
			InitializeComponent();
			Loaded += ApiKeyDlg_Loaded;
			MouseLeftButtonDown += (s, e) => DragMove();

			apiKey.Text = deepL ? Settings.Default.DeepLKey : Settings.Default.ApiKey;
			// RegDay starts as the stored text and is replaced only when the picker's
			// selection-changed handler runs.
			RegDay = deepL ? Settings.Default.RegDeepL : Settings.Default.RegGoogle;

			ToolTip = deepL ? Properties.Resources.T_DeepLKey : Properties.Resources.T_GoogleKey;
			lblDay.Content = Properties.Resources.L_RegDay;

			// An empty or unparsable stored date shows today instead.
			regDay.SelectedDate = DateTime.TryParse(RegDay, out DateTime dt) ? dt : DateTime.Today;
			if (Lang.isJapan)
				regDay.SelectedDateFormat = DatePickerFormat.Long;
			else
			{
				regDay.SelectedDateFormat = DatePickerFormat.Short;
				regDay.Width = 100;
			}

			okButton.DataContext = new { Image = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/OKcheck.png")) };

			// Putting the caret after the existing key lets typing append to it.
			apiKey.SelectionStart = apiKey.Text.Length;
			apiKey.Focus();
		}

		// ロード時
		private void ApiKeyDlg_Loaded(object sender, RoutedEventArgs e)
		{
			// ウィンドウ枠・メニューの色を変える
			_Theme.Setup(null, false, true, true);

			// The hook is attached in Loaded because the HwndSource for this window exists by
			// then.
			System.Windows.Interop.HwndSource.FromHwnd(Handle).AddHook(WndProc);
		}

		private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
		{
			Win32API.SystemMenu(null, msg, wParam, ref handled);

			if (_Theme.CheckTheme(this, msg, lParam, true))
				handled = true;
			return IntPtr.Zero;
		}

		// ２ヶ月無料の確認期日
		private void regDay_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			// The result has a four-digit year, a two-digit month and a two-digit day joined by
			// hyphens; a cleared picker gives an empty string.
			RegDay = string.Format("{0:yyyy-MM-dd}", (sender as DatePicker)!.SelectedDate);
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// ApiKey stays null unless OK is pressed, and Trim drops whitespace copied along with
			// the key.
			ApiKey = apiKey.Text.Trim();
			DialogResult = true;
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
