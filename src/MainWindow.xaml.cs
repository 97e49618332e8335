/*
 * Watches the clipboard and opens a TextWindow for each new copied text, and holds the translation
 * calls that code elsewhere uses. Setting ClipListener registers or removes the window as a
 * clipboard listener; WM_CLIPBOARDUPDATE then reaches WndProc, which leads to OnClipboardUpdate
 * and Convert. Translate sends text to DeepL or to Google, using the Cloud API with a key or a
 * script endpoint without one, and adds the characters sent to CountDL or CountGG. Closing saves
 * those counts with a date prefix, and MainWindow_Loaded restores them through CheckCount only
 * when they fall in the current monthly window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Effects;

using Clipboard = System.Windows.Clipboard;
using Codeplex.Data;
using System.Web;
using CL = ControlLibrary.Libs;
using Setting = Translate.Properties.Settings;

namespace Translate
{
    public partial class MainWindow : Window
    {
        const string TRANSURL_GOOGLE = "https://translation.googleapis.com/language/translate/v2";
        const string TRANSURL_SCRIPT = "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec";
        const string TRANSURL_DEEPL = "https://api-free.deepl.com/v2/translate";

        /// <summary>
        /// CheckMaxUsed compares this limit with the monthly counts, and UsingData uses it as the
        /// base for the usage percentage.
        /// </summary>
        private const long maxChar = 500000; // 50万文字

        /// <summary>
        /// SetWindowPos flags: keep the current size and do not activate the window.
        /// </summary>
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOACTIVATE = 0x0010;
        /// <summary>
        /// Windows sends this message to windows registered through AddClipboardFormatListener.
        /// </summary>
        private const int WM_CLIPBOARDUPDATE = 0x031D;

        private ControlLibrary.ColorTheme _Theme = new ControlLibrary.ColorTheme();

        /// <summary>
        /// Used as both a date format and a length: a saved count is the date text followed by
        /// digits, and the first HISTORY.Length (10) characters are split off as the date.
        /// </summary>
        private const string HISTORY = "yyyy-MM-dd";

        /// <summary>
        /// Set while the key dialog is open so a second key press cannot open another one.
        /// </summary>
        private bool apiKeyDlg = false;
        private bool deepLMode = false;

        private IntPtr Handle => new WindowInteropHelper(this).Handle;

        #region クリップボード監視

        private bool _active;
        /// <summary>
        /// Tooltip and icon are refreshed on every set, but the listener is added or removed only
        /// when the value actually changes, so setting true twice does not register twice.
        /// </summary>
        public bool ClipListener
        {
            get { return _active; }
            set
            {
                bool old = _active;
                _active = value;
                activeButton.ToolTip = _active ? Properties.Resources.T_Active : Properties.Resources.T_Stop;
                string path = _active ? "pack://application:,,,/Resources/Active.ico" : "pack://application:,,,/Resources/Translate.ico";
                activeImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
                if (old == _active) return;
                if (_active == true) ControlLibrary.Win32API.AddClipboardFormatListener(this.Handle);
                else ControlLibrary.Win32API.RemoveClipboardFormatListener(this.Handle);
            }
        }
        #endregion

        // 文字数制限用
        public int CountGG { get; private set; } = 0;
        public int CountDL { get; private set; } = 0;

        #region 初期化

        public MainWindow()
        {
            InitializeComponent();

            Loaded += MainWindow_Loaded;
            Title = Properties.Resources.Title;

            // ドラッグ移動
            MouseLeftButtonDown += (s, e) => this.DragMove();

            // WINDOW WIDTHは画面解像度に依存する！
            SourceInitialized += (s, e) =>
            {
                // An empty saved position centers the window in the work area. The margin is
                // converted to device pixels for SetWindowPos; for example, a 1920-wide area, a
                // 400-wide window and a scale of 1.5 give (1920 - 400) / 2 * 1.5 = 1140.
                if (string.IsNullOrEmpty(Setting.Default.MiniWindow))
                {
                    var dpi = VisualTreeHelper.GetDpi(this);
                    var rect = SystemParameters.WorkArea;
                    var mgX = (rect.Width - this.Width) / 2 * dpi.DpiScaleX;
                    var mgY = (rect.Height - this.Height) / 2 * dpi.DpiScaleY;
                    ControlLibrary.Win32API.SetWindowPos(this.Handle, 0, (int)mgX, (int)mgY, 0, 0, SWP_NOACTIVATE | SWP_NOSIZE);
                }
                else ControlLibrary.Win32API.SetWindowPosition(Setting.Default.MiniWindow, this, true);
            };
            Closing += (s, e) =>
            {
                // The listener state must be read before it is switched off on the next lines;
                // otherwise false would always be saved.
                Setting.Default.Active = ClipListener;
                Setting.Default.DeepLMode = this.deepLMode;
                ClipListener = false;
                var reg = DateTime.Now.ToString(HISTORY);
                // The date prefix lets CheckCount tell which monthly window a saved count belongs
                // to.
                Setting.Default.CountGG = string.Format("{0}{1}", reg, CountGG);
                Setting.Default.CountDL = string.Format("{0}{1}", reg, CountDL);
                Setting.Default.MiniWindow = ControlLibrary.Win32API.GetWindowPosition(this.Handle);
                Setting.Default.SaveSetting();
            };
            // DeepL mode is restored only when a DeepL key exists.
            this.deepLMode = (!string.IsNullOrEmpty(Setting.Default.DeepLKey) && Setting.Default.DeepLMode == true);

            // 変換先言語（既定は日本語）
            var ci = new CultureInfo(Setting.Default.LCID, false);
            this.ToolTip = string.Format(Properties.Resources.T_Foreign, ci.DisplayName);
            this.lang.DataContext = new
            {
                Image = App.vMenuList.Find(n => n.lcid == Setting.Default.LCID)?.image,
            };
        }
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _Theme.Setup(null, false, true, false);
            HwndSource.FromHwnd(this.Handle).AddHook(this.WndProc);

            // clip入力を受付ける事を通知
            ClipListener = Setting.Default.Active;
            ChangeTheme(_Theme.DarkMode);

            // 文字数制限
            CountGG = CheckCount(Setting.Default.RegGoogle, Setting.Default.CountGG);
            // Each service's saved count is kept only if it falls in the monthly window that
            // starts on that service's registration day.
            CountDL = CheckCount(Setting.Default.RegDeepL, Setting.Default.CountDL);
        }
        private void langPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // PopupMenu only adds items, so the list is cleared first to avoid duplicates each
            // time the popup loads.
            langPopup.Items.Clear();
            App.PopupMenu(langPopup.Items, Setting.Default.LCID);
        }
        private int CheckCount(string regDate, string regCount)
        {
            // Any malformed piece of the saved data, or an unparsable registration date, resets
            // the count to 0.
            if (regCount.Length <= HISTORY.Length) return 0;
            if (!DateTime.TryParse(regDate, out _)) return 0;
            if (!int.TryParse(regCount.Substring(HISTORY.Length), out int count)) return 0;
            if (!DateTime.TryParse(regCount.Substring(0, HISTORY.Length), out DateTime repo)) return 0;
            var day = DateTime.Parse(regDate).Day;
            var today = DateTime.Today;
            // A registration day past the end of a month is clamped, so day 31 becomes 30 in a
            // 30-day month and 28 or 29 in February.
            DateTime regDayOf(DateTime t) => new DateTime(t.Year, t.Month, Math.Min(day, DateTime.DaysInMonth(t.Year, t.Month)));
            // The billing month that holds today began a month earlier while today is before this
            // month's registration day.
            var regd = regDayOf(today);
            if (today < regd) regd = regDayOf(today.AddMonths(-1));
            // The window runs from regd up to but not including the next month's registration day;
            // with regd on the 15th, a count saved on the 14th is dropped and one saved on the 15th
            // is kept.
            var until = regDayOf(regd.AddMonths(1));
            return (regd <= repo && repo < until) ? count : 0;
        }

        #endregion

        #region フレーム枠の色分け（アクティブ時とすれあった時に変えている）
        public void FrameColor(bool active)
        {
            // Active shows a violet glow and border; inactive removes the effect and uses a blue
            // border.
            if (active)
            {
                DropShadowEffect effect = new DropShadowEffect();
                effect.Color = Colors.Violet;
                effect.BlurRadius = 12.3;
                effect.ShadowDepth = 0.0;
                effect.Direction = 327.9;
                this.Effect = effect;
                frame.BorderBrush = Brushes.Violet;
            }
            else
            {
                this.Effect = null;
                frame.BorderBrush = Brushes.Blue;
            }
        }
        #endregion

        #region ボタンのイベント処理
        // 監視
        private void ActiveButton_Click(object sender, RoutedEventArgs e) => ClipListener = !ClipListener;

        // 終了
        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        // 最小化
        private void MinimButton_Click(object sender, RoutedEventArgs e) => this.WindowState = WindowState.Minimized;
        #endregion

        // Window メッセージを処理する
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // setup menu
            ControlLibrary.Win32API.SystemMenu(null, msg, wParam, ref handled);

            // color mode
            if (_Theme.CheckTheme(this, msg, lParam, false))
            {
                // The theme check can report a change of light or dark mode, and the window colors
                // then follow it.
                ChangeTheme(_Theme.DarkMode);
                handled = true;
            }
            // clip-changed
            if (msg == WM_CLIPBOARDUPDATE)
            {
                OnClipboardUpdate();
                handled = true;
            }
            return IntPtr.Zero;
        }

        // ダークモードとライトモードの色設定
        private void ChangeTheme(bool dark)
        {
            frame.Background = dark ? new SolidColorBrush(Color.FromRgb(0x25, 0x25, 0x26)) : Brushes.WhiteSmoke;

            this.activeButton.DataContext = new
            {
                枠色 = dark ? Brushes.Gray : Brushes.DarkGray,
                地色 = dark ? new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20)) : Brushes.WhiteSmoke,
                文字色 = dark ? Brushes.Yellow : Brushes.Aquamarine,
            };
        }

        // clip-changed
        private void OnClipboardUpdate()
        {
            // Clipboard access can throw while another process holds the clipboard; the failure
            // becomes a short error tip instead of an exception.
            try
            {
                if (Clipboard.ContainsText())
                {
                    // The text is trimmed first, so a copy of only whitespace reaches Convert's
                    // empty check.
                    Convert(Setting.Default.LCID, Clipboard.GetText().Trim());
                }
            }
            catch
            {
                ControlLibrary.MsgBox.PopupTip(this, Properties.Resources.E_ClipData, Colors.Red, Colors.AntiqueWhite, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
            }
        }

        public void Convert(int lcid, string data)
        {
            // データがない
            if (data.Length == 0)
            {
                ControlLibrary.MsgBox.PopupTip(this, Properties.Resources.E_Empty, Colors.Red, Colors.AntiqueWhite, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                return;
            }

            // 阿修羅用に暫定的に…前回のものは処理しない
            if (App.PreviousData == data) return;
            // Saving the text before the window opens means the same text copied twice in a row
            // opens only one window.
            App.PreviousData = data;

            // The current mouse position is handed to the new TextWindow.
            System.Windows.Point mp = AdvancedMouse.MouseControling.GetPosition;

            var wind = new TextWindow(lcid, mp)
            {
                Owner = this,
            };
            wind.text.Text = data;
            wind.Show();
        }
        #region キー操作

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Plain letter keys trigger commands; any other key goes to the base handler.
            switch (e.Key)
            {
                case Key.Escape: // Esc
                    Close();
                    break;
                case Key.V: // v
                    App.AboutDlg(this.Handle);
                    break;
                case Key.K: // k
                    SetAPIKey(this);
                    break;
                case Key.Q: // q
                    Lang_Click(this, new RoutedEventArgs());
                    break;
                case Key.U: // u
                    UsingData(this);
                    break;
                case Key.A: // a
                    ChangeAPI(this);
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        /// <summary>
        /// Edits the key for the active service only, saving the key and registration date only
        /// when the dialog returns true. The listener is off while the dialog is open and is always
        /// turned on afterwards, whatever its earlier state. An empty DeepL key forces Google mode.
        /// </summary>
        public void SetAPIKey(Window win)
        {
            if (apiKeyDlg) return;
            apiKeyDlg = true;
            ClipListener = false;
            var dlg = new ApiKeyDlg(this.deepLMode)
            {
                Owner = win,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                if (this.deepLMode)
                {
                    Setting.Default.DeepLKey = dlg.ApiKey;
                    Setting.Default.RegDeepL = dlg.RegDay;
                }
                else
                {
                    Setting.Default.ApiKey = dlg.ApiKey;
                    Setting.Default.RegGoogle = dlg.RegDay;
                }
            }
            if (string.IsNullOrEmpty(Setting.Default.DeepLKey))  this.deepLMode = false;
            apiKeyDlg = false;
            ClipListener = true;
        }

        public void ChangeAPI(Window win)
        {
            // When DeepL is chosen with no key, the key dialog opens. If it is cancelled,
            // SetAPIKey turns DeepL mode back off, so the tip reports the Google mode.
            this.deepLMode = !this.deepLMode;
            if (this.deepLMode && string.IsNullOrEmpty(Setting.Default.DeepLKey))
            {
                SetAPIKey(win);
            }
            ControlLibrary.MsgBox.PopupTip(win, this.deepLMode ? Properties.Resources.M_DeepL : Properties.Resources.M_GCP, Colors.Blue, Colors.AntiqueWhite, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        /// <summary>
        /// An empty result means the text may be sent. A message is returned only when the active
        /// service has a key and the new total would exceed maxChar; for example, CountGG 499,000
        /// plus 1,500 gives 500,500, which is over the limit. Without a key, no limit is checked.
        /// </summary>
        public string CheckMaxUsed(long length)
        {
            if (deepLMode)
            {
                if (!string.IsNullOrEmpty(Setting.Default.DeepLKey))
                {
                    if (maxChar < CountDL + length)
                    {
                        return string.Format(Properties.Resources.E_MaxDeepL, maxChar);
                    }
                    return string.Empty;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(Setting.Default.ApiKey))
                {
                    if (maxChar < CountGG + length)
                    {
                        return string.Format(Properties.Resources.E_MaxGoogle, maxChar);
                    }
                    return string.Empty;
                }
            }
            return string.Empty;
        }

        public void UsingData(Window win)
        {
            if (deepLMode)
            {
                if (!string.IsNullOrEmpty(Setting.Default.DeepLKey))
                {
                    // For example, 125,000 characters out of 500,000 gives 25.
                    double chPer = (double)CountDL / maxChar * 100;
                    string message = string.Format(Properties.Resources.M_UseDeepL, CountDL, chPer);
                    ControlLibrary.MsgBox.PopupTip(win, message, Colors.Blue, Colors.AntiqueWhite, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                    return;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(Setting.Default.ApiKey))
                {
                    double chPer = (double)CountGG / maxChar * 100;
                    var message = string.Format(Properties.Resources.M_UseGoogle, CountGG, chPer);
                    ControlLibrary.MsgBox.PopupTip(win, message, Colors.Blue, Colors.AntiqueWhite, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                    return;
                }
            }
            // This tip is shown when the active service has no key.
            ControlLibrary.MsgBox.PopupTip(win, Properties.Resources.M_GAS, Colors.Blue, Colors.AntiqueWhite, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }
        private void Lang_Click(object sender, RoutedEventArgs e) => this.langPopup.IsOpen = true;

        #endregion

        #region 翻訳
        /// <summary>
        /// A failure comes back as text starting with "!!ERRor:" rather than as an exception. The
        /// Google path uses the script when no API key is set and the Cloud API otherwise; only the
        /// Cloud API path adds to CountGG.
        /// </summary>
        public async Task<string> Translate(string text, string type)
        {
            if (deepLMode)
            {
                return await DeepL(text, type);
            }
            else
            {
                string code = string.Empty;
                try
                {
                    var apiKey = Properties.Settings.Default.ApiKey;
                    if (string.IsNullOrEmpty(apiKey))
                    {
                        // APIキーが無い時はスクリプトを使う
                        var tt = type.Substring(0, 2);
                        var dict = new Dictionary<string, string> {
                                                    { "text", text },
                                                    { "source", "" },
                                                    { "target", tt }};
                        dynamic dy = DynamicJson.Parse(await CL.GetHtmlData(TRANSURL_SCRIPT, dict, null));
                            // Only a response code of 200 yields the translation; any other code
                            // yields the error text.
                            if (dy.code == 200) code = dy.text; else code = "!!ERRor:" + Properties.Resources.E_Translate;
                    }
                    else
                    {
                        var dict = new Dictionary<string, string> {
                            { "key", apiKey },
                            { "q", text },
                            { "target", type}};
                        dynamic dy = DynamicJson.Parse(await CL.GetHtmlData(TRANSURL_GOOGLE, dict, null));
                        // The Cloud API returns HTML-escaped text, so entities are decoded. The
                        // count grows only after a successful parse.
                        code = HttpUtility.HtmlDecode(dy.data.translations[0].translatedText);
                        CountGG += text.Length;
                    }
                }
                catch (Exception)
                {
                    code = "!!ERRor:" + Properties.Resources.E_Translate;
                }
                return code;
            }
        }
        public async Task<string> DeepL(string text, string type)
        {
            string code = string.Empty;
            try
            {
                var apiKey = Properties.Settings.Default.DeepLKey;
                // Regional codes are passed through whole and any other code is cut to two
                // letters; for example, "EN-US" lowers to "en-us", matches and is sent unchanged,
                // while "ja-JP" becomes "ja".
                var regionalCodes = new[] { "en-gb", "en-us", "pt-pt", "pt-br" };
                var targetLang = Array.IndexOf(regionalCodes, type.ToLower()) < 0 ?
                    type.Substring(0, 2) : type;
                var dict = new Dictionary<string, string> {
                    { "auth_key", apiKey },
                    { "text", text },
                    { "target_lang", targetLang }};
                dynamic dy = DynamicJson.Parse(await CL.GetHtmlData(TRANSURL_DEEPL, dict, null));
                code = dy.translations[0].text;
                CountDL += text.Length;
            }
            catch (Exception)
            {
                code = "!!ERRor:" + Properties.Resources.E_Translate;
            }
            return code;
        }
        /// <summary>
        /// Returns the language of the first detection, or an empty string on any failure.
        /// </summary>
        public async Task<string> detect(string text, string apiKey)
        {
            string code = string.Empty;
            try
            {
                const string DETECTURL = "https://translation.googleapis.com/language/translate/v2/detect";
                var dict = new Dictionary<string, string> {
                            { "key", apiKey },
                            { "q", text }};
                dynamic dy = DynamicJson.Parse(await CL.GetHtmlData(DETECTURL, dict, null));
                code = dy.data.detections[0][0].language;
            }
            catch (Exception) { }
            return code;
        }
        #endregion
    }
}
