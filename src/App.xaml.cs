/*
 * Starts the application. It sets per-monitor DPI awareness, detects a store install and its work
 * folder, and reads language switches from the command line. It stops early when
 * CurrentLib.CheckCurrent rejects the start under MxKey; otherwise it loads settings and shows
 * MainWindow. It also owns vMenuList, the shared language list behind the popup menus. PopupMenu
 * moves the current language to the top and builds one item per entry; clicking an item either
 * changes the default target language or retranslates the given text. On exit, the instance check
 * is closed and the theme hook freed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using ControlLibrary;
using Translate.Properties;

namespace Translate
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		public const string ModuleIconUri = "pack://application:,,,/Resources/Translate.ico";
		public const string ArgsURL = "translate-args:";
		const	string	MxKey = "MELVOLIA.Translate";

		// アプリケーション開始アドレス
		public static string StartupFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Translate.lnk");
		public static string ModuleIcon => Path.Combine(WorkPath, "Translate.ico");

		protected override void OnStartup(StartupEventArgs e)
		{
			Win32API.SetProcessDpiAwarenessContext(DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);

			base.OnStartup(e);

			StoreApp = Libs.GetStoreLocal(Environment.GetCommandLineArgs()[0], "STORE_PACKAGE_FAMILY_PLACEHOLDER", out string storePath);
			WorkPath = AssemblyData.GetFilePath(Assembly.GetExecutingAssembly(), storePath);

			// Only the switches are used here; the other output of the split is discarded.
			string[] switches = Libs.ArgumentSplit(e.Args, ArgsURL, out _);

			int lcid = 0;
			string language = string.Empty;
			foreach (string m in switches)
			{
				// Lower-casing makes "/EN" and "/en" equal, and also matches "LCID:" as "lcid:".
				// Unknown switches are ignored, and when several language switches appear the last
				// one wins.
				switch (m.ToLower())
				{
				case "/en": language = "en-US"; break;
				case "/de": language = "de-DE"; break;
				case "/es": language = "es-ES"; break;
				case "/fr": language = "fr-FR"; break;
				case "/ja": language = "ja-JP"; break;
				case string s when s.StartsWith("lcid:"):
					// A value such as "lcid:abc" leaves lcid at 0, which later means "use the
					// stored setting".
					if (!int.TryParse(s.Substring(5), out lcid))
						lcid = 0;
					break;
				}
			}
			// With no language switch, an empty string is passed.
			Translate.Properties.Resources.Culture = Lang.SetCultureInfo(language);

			// ヘルプ用言語指定
			Settings.Default.LCID = Translate.Properties.Resources.Culture.LCID;

			if (!CurrentLib.CheckCurrent(MxKey, "", true))
			{
				Current.Shutdown();
				return;
			}

			ColorTheme.DllHook(false, true);

			if (StoreApp)
				Libs.CopyModuleIcon(ModuleIcon, ModuleIconUri, false);

			// Each preset gets its display name from CultureInfo and its icon from the resource
			// PNG named after res.
			foreach (LangData data in vMenuList)
			{
				CultureInfo ci = new CultureInfo(data.lcid, false);
				data.name = ci.DisplayName;
				data.image = new BitmapImage(new Uri("pack://application:,,,/Resources/" + data.res + ".png"));
			}

			Settings.Default.LoadSetting();

			// A positive lcid from the command line overrides the loaded setting; otherwise the
			// local lcid takes the stored value for the lookup below.
			if (0 < lcid)
				Settings.Default.LCID = lcid;
			else
				lcid = Settings.Default.LCID;

			// 未登録の場合は復旧する！
			var lang = vMenuList.Find((LangData n) => n.lcid == lcid);
			// An LCID that is not in the list replaces any earlier WORLD entry with a new one
			// appended at the end. The list therefore never holds more than one WORLD entry added
			// here.
			if (lang == null)
			{
				lang = vMenuList.Find((LangData n) => n.res == "WORLD");
				if (lang != null)
					vMenuList.Remove(lang);
				CultureInfo ci = new CultureInfo(lcid, false);
				LangData data = new LangData(lcid, "WORLD");
				data.name = ci.DisplayName;
				data.image = new BitmapImage(new Uri("pack://application:,,,/Resources/" + data.res + ".png"));
				vMenuList.Add(data);
			}

			new MainWindow().Show();
		}

		// Popup menu
		public static void PopupMenu(ItemCollection items, int lcid, string? text = null)
		{
			// 優先表示
			int index = vMenuList.FindIndex((LangData n) => n.lcid == lcid);
			// An index of 0 is already on top, and -1 means not found, so both leave the order
			// alone. The move changes the shared list, so it also holds for later menus.
			if (0 < index)
			{
				LangData top = vMenuList[index];
				vMenuList.RemoveAt(index);
				vMenuList.Insert(0, top);
			}

			// メニューに召集言語を登録
			foreach (var mnu in vMenuList)
			{
				HighlightableMenuItem item = new HighlightableMenuItem();
				item.Header = mnu.name ?? "";
				Image img = new Image();
				img.Source = mnu.image;
				img.Width = 16;
				item.Icon = img;
				item.Tag = mnu;
				// The handler captures item, lcid and text; choosing the language that is already
				// current does nothing.
				item.Click += (s, e) =>
				{
					var lang = (item.Tag as LangData)!;
					if (lcid == lang.lcid)	return;
					MainWindow win = (Current.MainWindow as MainWindow)!;
					// A null text marks the menu behind the language button, so the icon, tooltip
					// and stored LCID change. Otherwise the captured text is translated again.
					if (text == null)	// ! 言語切替ボタン
					{
						win.lang.DataContext = new { Image = lang.image };
						win.ToolTip = string.Format(Translate.Properties.Resources.T_Foreign, mnu.name);
						Settings.Default.LCID = lang.lcid;
					}
					else
					{
						// Convert returns early when its text equals PreviousData, so clearing it
						// forces the retranslation.
						PreviousData = string.Empty;
						win.Convert(lang.lcid, text);
					}
				};
				items.Add(item);
			}
		}

		// クローズ時：現在のアプリをクローズ
		protected override void OnExit(ExitEventArgs e)
		{
			CurrentLib.Close();
			ColorTheme.DllFree();
			base.OnExit(e);
		}

		// 現在のアプリ
		private CurrentApp CurrentLib = new CurrentApp();

		/// <summary>
		/// List order is the starting menu order; PopupMenu reorders it in place.
		/// </summary>
		public static List<LangData> vMenuList = new List<LangData>()
		{
			new LangData(1041, "JPN"),
			new LangData(1033, "USA"),
			new LangData(2057, "ENG"),
			new LangData(1036, "FRN"),
			new LangData(3082, "SPN"),
			new LangData(1031, "GER"),
			new LangData(1040, "ITR"),
			new LangData(1058, "UKR"),
			new LangData(1042, "KOR"),
			new LangData(1028, "TWN"),
			new LangData(2052, "CHA"),
		};

		// アプリケーションのフォルダパス
		public static string WorkPath { get; private set; } = string.Empty;
		// Store経由
		public static bool StoreApp { get; private set; } = false;

		// 前回のデータ
		public static string PreviousData { get; set; } = string.Empty;

		public static VersionInfo VerInfo { get; private set; } = new VersionInfo(Assembly.GetExecutingAssembly());

		private void App_Activated(object sender, EventArgs e)
		{
			// Switches the main window's frame between its highlighted and plain look as the
			// application gains or loses focus.
			if (Current.MainWindow is MainWindow mw)	mw.FrameColor(true);
		}

		private void App_Deactivated(object sender, EventArgs e)
		{
			if (Current.MainWindow is MainWindow mw)	mw.FrameColor(false);
		}

		// About ダイアログ
		public static void AboutDlg(nint hwnd)
		{
			// The link shown in the About box depends on whether the app came through the store.
			string url = StoreApp ? "https://blog.example/article/Translate.html" : "https://www.vector.co.jp/soft/winnt/edu/se524691.html";
			VerInfo.Title = "文章ほんやく Version " + VerInfo.VersionStr;
			VerInfo.VectorUrl = url;
			VerInfo.Copyright = "Copyright 2022-2026.";
			VerInfo.IconImage = new BitmapImage(new Uri(ModuleIconUri));
			new AboutDialog(VerInfo).Show3(hwnd, null);
		}
	}
}
