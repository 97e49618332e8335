/*
 * Shows the translation of some text into one target language, given by LCID, in a borderless
 * window with copy, font, voice and language actions. The constructor resolves the culture, the
 * voice code and the saved placement. Loaded installs the window hook and, after a short delay,
 * calls Convert. Convert checks the usage limit through the main window, awaits its Translate and
 * replaces the shown text. Font name and size live in the shared settings bound to the text box,
 * so SetFontDlg and the Ctrl size keys change it.
 */
using ControlLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using static ControlLibrary.Win32API;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using Translate.Properties;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Media;
using System.Linq;

namespace Translate
{
    public partial class TextWindow : Window
	{
		/// <summary>
		/// Maps some LCIDs to another LCID whose hex form is passed to VoiceTalk; unlisted LCIDs
		/// use their own. For 2064 the code is "410" (1040 in hex), while 1041, not listed, gives
		/// "411".
		/// </summary>
		private static List<(int lcid, int id)> LangVoice = new List<(int lcid, int id)>
		{
			( 2064  ,   1040 ) ,	//  (italy)	イタリア語（スイス）
			( 2067  ,	1043 ) ,	//  (Nederlands-Belgi)	オランダ語（ベルギー）
			( 2072  ,	1048 ) ,	//	(Romana-Moldova)	ルーマニア語（モルドバ） 
			( 2073  ,	1049 ) ,	//  (Ruslan-Moldova)	ロシア語（モルドバ） 
			( 2077  ,	1053 ) ,	//  (Svenska-Finland)	スウェーデン語（フィンランド)
		};

		private VoiceTalk Voice = null;

		private int lanLcid = 0;
		private CultureInfo lanInfo;

		private IntPtr Handle => new WindowInteropHelper(this).Handle;

		private ColorTheme _Theme = new ColorTheme();

		/// <summary>
		/// Bounds for UpdateFontSize, which steps the shared FontSize by 1 and keeps it within
		/// 10..30.
		/// </summary>
		private const int maxFontSize = 30;
		private const int minFontSize = 10;

		public TextWindow(int lcid, Point pos)
		{
			InitializeComponent();
			Loaded += TextWindow_Loaded;
			Title = Translate.Properties.Resources.Title;

			lanLcid = lcid;
			int i = LangVoice.FindIndex(n => n.lcid == lcid);
			string code = $"{lcid:X}";
			if (0 <= i) { 
				code = $"{LangVoice[i].id:X}"; 
			}
			lanInfo = new System.Globalization.CultureInfo(lcid, false);
			LangData ld = App.vMenuList.Find(n => n.lcid == lcid);
			// A language with no entry in App.vMenuList starts with voice 0. VoiceChange writes
			// the user's pick back to the entry, so later windows for that language reuse it.
			Voice = new VoiceTalk(code, ld == null ? 0: ld.voice);

			MouseLeftButtonDown += (s, e) => { DragMove(); };
			text.MouseLeftButtonDown += (s, e) => { DragMove(); };

			SourceInitialized += (s, e) => {
				var wp = WINDOWPLACEMENT.CreateFromCsv(Settings.Default.TextWindow);
				// With no saved placement, the window opens at pos with its XAML size converted to
				// device pixels. For Width 400 at 150% scaling, the right edge is pos.X + 600.
				// Otherwise the saved placement is moved to pos.
				if(wp.IsEmpty())
				{
					var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
					wp.rcNormalPosition_left = (int)pos.X;
					wp.rcNormalPosition_top = (int)pos.Y;
					wp.rcNormalPosition_right = (int)(pos.X + Width * dpi.DpiScaleX);
					wp.rcNormalPosition_bottom = (int)(pos.Y + Height * dpi.DpiScaleY);
				}
				else
				{
					wp.Move((int)pos.X, (int)pos.Y);
				}
				Win32API.SetWindowPosition(wp.ToCsvString(), this);
			};
			Closing += (s,e) => { 
				Settings.Default.TextWindow = Win32API.GetWindowPosition(Handle);
				App.PreviousData = string.Empty;
				Voice?.STalk.SpeakAsyncCancelAll();
			};

			this.ToolTip = string.Format(Translate.Properties.Resources.T_Foreign, lanInfo.DisplayName);

			lang.DataContext = new { Image = App.vMenuList.Find(n => n.lcid == lanLcid)?.image };
			copy.DataContext = new { Image = this.FindResource("Copy")};
			font.DataContext = new { Image = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/font.png")) };
			// The text follows the font and size that SetFontDlg and UpdateFontSize change.
			text.DataContext = Settings.Default;

			// The voice button starts collapsed and disabled. It is enabled only when speech is
			// available and at least one voice is listed, and VTalking checks IsEnabled before
			// speaking.
			voice.IsCollapsed = true;
			voice.IsEnabled = false;
			if(null != Voice)
			{
				SapiTalk st = Voice.STalk;
				if(st.Enable) {
					var vTalkList = Voice.vTalkList;
					voice.IsEnabled = 0 < vTalkList.Count;
					st.SetPopupMenu(voice, vTalkList);
					voice.DataContext = new { Image = this.FindResource("VoiceOn") };
				}
			}

			text.FlowDirection = lanInfo.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
		}

		private void TextWindow_Loaded(object sender, RoutedEventArgs e)
		{
			_Theme.Setup(null);
			HwndSource.FromHwnd(Handle).AddHook(WndProc);

			// Convert runs after a 100 ms delay from a queued dispatcher call, so Loaded returns
			// before translation starts. It uses whatever the box holds at that point.
			this.Dispatcher.InvokeAsync(async () => {
				await System.Threading.Tasks.Task.Delay(100);
				Convert(text.Text);
			});
		}

		private void langPopup_Loaded(object sender, RoutedEventArgs e)
		{
			// The popup is rebuilt on each load from the current language and text.
			langPopup.Items.Clear();
			App.PopupMenu(langPopup.Items, lanLcid, text.Text);
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			Win32API.SystemMenu(null,msg,wParam,ref handled);

			if(_Theme.CheckTheme(this, msg, lParam))
			{
				handled = true;
			}
			if(Win32API.WM_NCHITTEST != msg)
			{
				return IntPtr.Zero;
			}
			handled = true; // 処理済み
			// Screen coordinates are packed the same way as in SetFontDlg: low word x, high word
			// y, with the sign kept by the short casts.
			var pos = new Point((short)((long)lParam), (short)((long)lParam >> 16));
			var pt = this.PointFromScreen(pos);
			var resizeFrameHorizontalBorderHeight = SystemParameters.ResizeFrameHorizontalBorderHeight;
			var resizeFrameVerticalBorderWidth = SystemParameters.ResizeFrameVerticalBorderWidth;
			var shadowSize = 2;
			
			// Corners are tested before edges because their rectangles overlap the edge strips.
			// The bottom-right grip is twice the frame size in each direction. A point in no band
			// returns 1, except the top 2-pixel strip, which returns 2.
			if(new Rect(0,0, resizeFrameVerticalBorderWidth, resizeFrameHorizontalBorderHeight).Contains(pt))
			{
				return (IntPtr)Win32API.HTTOPLEFT;
			}
			if(new Rect(this.Width - resizeFrameVerticalBorderWidth, 0, resizeFrameVerticalBorderWidth, resizeFrameHorizontalBorderHeight).Contains(pt))
			{
				return (IntPtr)Win32API.HTTOPRIGHT;
			}
			if(new Rect(0, this.Height - resizeFrameHorizontalBorderHeight, resizeFrameVerticalBorderWidth, resizeFrameHorizontalBorderHeight).Contains(pt))
			{
				return (IntPtr)Win32API.HTBOTTOMLEFT;
			}
			if(new Rect(this.Width - resizeFrameVerticalBorderWidth * 2, this.Height - resizeFrameHorizontalBorderHeight * 2, resizeFrameVerticalBorderWidth * 2, resizeFrameHorizontalBorderHeight * 2).Contains(pt))
			{
				return (IntPtr)Win32API.HTBOTTOMRIGHT;
			}

			if(new Rect(0,shadowSize,this.Width,resizeFrameVerticalBorderWidth).Contains(pt))
			{
				return (IntPtr)Win32API.HTTOP;
			}

			if(new Rect(0,0, resizeFrameVerticalBorderWidth,this.Height).Contains(pt))
			{
				return (IntPtr)Win32API.HTLEFT;
			}
			if(new Rect(this.Width - resizeFrameVerticalBorderWidth,0, resizeFrameVerticalBorderWidth,this.Height).Contains(pt))
			{
				return (IntPtr)Win32API.HTRIGHT;
			}
			if(new Rect(0, this.Height - resizeFrameHorizontalBorderHeight, this.Width,resizeFrameHorizontalBorderHeight).Contains(pt))
			{
				return (IntPtr)Win32API.HTBOTTOM;
			}
			if(new Rect(0,0,this.Width,shadowSize).Contains(pt))
			{
				return (IntPtr)2;
			}

			return(IntPtr)1;
		}

		/// <summary>
		/// The spinner runs until one of three exits stops it: data.Length over the usage limit, an
		/// error reply from Translate, or success.
		/// </summary>
		public async void Convert(string data)
		{
			progress.IsRunning = true;
			progress.IsIndeterminate = true;
			progress.LoadingText = string.Empty;

			MainWindow mw = System.Windows.Application.Current.MainWindow as MainWindow;
			string err = mw.CheckMaxUsed(data.Length);
			if(!string.IsNullOrEmpty(err))
			{
				progress.IsRunning = false;
				MsgBox.PopupTip(this, err, System.Windows.Media.Colors.Red, System.Windows.Media.Colors.AntiqueWhite, System.Windows.Controls.Primitives.PlacementMode.Center, 2000, 12);
				return;
			}
			data = await mw.Translate(data, lanInfo.Name);
			// Errors come back as text with this 8-character prefix. Substring(8) removes it so
			// only the message appears in the tip.
			if(data.StartsWith("!!ERRor:"))
			{
				progress.IsRunning = false;
				MsgBox.PopupTip(this, data.Substring(8), System.Windows.Media.Colors.Red, System.Windows.Media.Colors.AntiqueWhite, System.Windows.Controls.Primitives.PlacementMode.Center, 2000, 12);
				return;
			}

			progress.IsRunning = false;
			text.Text = data;

			this.Activate();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			var mw = System.Windows.Application.Current.MainWindow as MainWindow;
			// Shortcuts are plain letters with no modifier check; keys not listed go to the base
			// handler.
			switch(e.Key)
			{
				case Key.Escape:
					this.Close();
					break;
				case Key.C:
					CCopy();
					break;
				case Key.F:
					SetFont();
					break;
				case Key.T:
					VTalking();
					break;
				case Key.V:
					App.AboutDlg(this.Handle); 
					break;
				case Key.K:
					mw.SetAPIKey(this);
					break;
				case Key.Q:
					Lang_Click(this,new RoutedEventArgs());
					break;
				case Key.U:
					mw.UsingData(this);
					break;
				case Key.A:
					mw.ChangeAPI(this);
					break;
				default:
					base.OnKeyDown(e);
					break;
			}
		}

        private void scroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only Control may be held. Wheel up (positive Delta) enlarges the text and wheel down
            // shrinks it. Handled keeps the scroll viewer from also scrolling.
            if(ModifierKeys.Control == Keyboard.Modifiers)
            {
                UpdateFontSize(0 < e.Delta);
                e.Handled = true;
            }
        }

        private void scroll_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ModifierKeys.Control == Keyboard.Modifiers)
            {
                // PageUp (Prior) enlarges and PageDown (Next) shrinks, again only with Control
                // alone.
                if (Key.Prior == e.Key || Key.Next == e.Key)
                {
                    UpdateFontSize(Key.Prior == e.Key);
                    e.Handled = true;
                }
            }
        }

        //サイズの更新
        private void UpdateFontSize(bool up)
        {
            // Raising the property change after each step is what updates the text box bound to
            // Settings.Default. At 30 an increase does nothing, as does a decrease at 10.
            if (up)
            {
                if (Settings.Default.FontSize < maxFontSize)
                {
                    Settings.Default.FontSize += 1;
                    Settings.Default.OnPropertyChanged("FontSize");
                }
            }
            else
            {
                if (Settings.Default.FontSize > minFontSize)
                {
                    Settings.Default.FontSize -= 1;
                    Settings.Default.OnPropertyChanged("FontSize");
				}
            }
        }

		private void SetFont()
		{
			var mw = System.Windows.Application.Current.MainWindow as MainWindow;
			// ClipListener stays off while the modal dialog is open and is turned back on once
			// ShowDialog returns.
			mw.ClipListener = false;
			var dlg = new SetFontDlg { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
			dlg.ShowDialog();
			mw.ClipListener = true;
		}

		private void VTalking()
		{
			if(!voice.IsEnabled) { return; }
            // Any speech in progress is cancelled first, and reading of the current text starts
            // 100 ms later on the dispatcher.
            Voice.STalk.SpeakAsyncCancelAll();
			this.Dispatcher.InvokeAsync(async () => {
				await System.Threading.Tasks.Task.Delay(100);
				Voice.STalk.Readaloud(text.Text);
			});
		}

		private void CCopy()
		{
			var mw = System.Windows.Application.Current.MainWindow as MainWindow;
			mw.ClipListener = false;
			// ClipListener is switched off only around this clipboard write.
			System.Windows.Clipboard.SetData(DataFormats.UnicodeText, text.Text);
			mw.ClipListener = true;
		}

		private void Lang_Click(object sender, RoutedEventArgs e)
        {
            langPopup.IsOpen = true;
        }

		private void Copy_Click(object sender, RoutedEventArgs e)
		{
			CCopy();
		}

		private void Font_Click(object sender, RoutedEventArgs e)
		{
			SetFont();
		}

		private void VoiceButton_Click(object sender, RoutedEventArgs e)
		{
			VTalking();
		}

		private void VoiceChange(object sender, ContextMenuEventArgs e)
        {
			var ld = App.vMenuList.Find(n => n.lcid == lanLcid);
			// Stores the selected voice number for this language, which the constructor passes to
			// VoiceTalk the next time a window for it opens.
			if (ld != null) { ld.voice = Voice.STalk.AvatorNo; }

		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
    }
}
