/*
 * Saves the application's settings to one XML file under App.WorkPath and reads them back.
 * SaveSetting writes a flat Settings element followed by a VoiceParam block built from the shared
 * App.vMenuList. LoadSetting walks the file through GetSettings, which matches elements by name
 * and hands the VoiceParam subtree to ReadXmlVoice; ReadXmlVoice updates or appends entries in
 * App.vMenuList. After reading, LoadSetting converts values from files whose stored Version is
 * below 15 or 17, then turns FontName into FFamily.
 */
using ControlLibrary;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml;

namespace Translate.Properties
{
    /// <summary>
    /// Setting.xml 管理
    /// </summary>
    internal sealed class Settings : ViewModelBase
    {
        /// <summary>
        /// SaveSetting and LoadSetting both combine this name with App.WorkPath, so they read and
        /// write the same file.
        /// </summary>
        const string _strFileName = "Setting.xml";

        /// <summary>
        /// ファイルバージョン
        /// </summary>
        int Version;

        /// <summary>
        /// ConfigLangが日本語の時の読み上げボイス
        /// </summary>
        int TalkerJa;

        /// <summary>
        /// ConfigLangが日本語以外の時の読み上げボイス
        /// </summary>
        int TalkerFo;

        /// <summary>
        /// Created once and shared through this property; the fields keep their initial values
        /// until LoadSetting overwrites them from the file.
        /// </summary>
        public static Settings Default { get; } = new Settings();

        /// <summary>
        /// 表示フォント
        /// </summary>
        public FontFamily FFamily { get; set; }

        /// <summary>
        /// DeepLモード
        /// </summary>
        public bool DeepLMode { get; set; }

        /// <summary>
        /// 小窓モード
        /// </summary>
        public string MiniWindow { get; set; } = string.Empty;

        /// <summary>
        /// 大窓モード
        /// </summary>
        public string TextWindow { get; set; } = string.Empty;

        /// <summary>
        /// APIキー
        /// </summary>
        public string ApiKey { get; set; } = string.Empty;

        /// <summary>
        /// Google登録年月日
        /// </summary>
        public string RegGoogle { get; set; } = string.Empty;

        /// <summary>
        /// Google使用量
        /// </summary>
        public string CountGG { get; set; } = string.Empty;

        /// <summary>
        /// DeepLキー
        /// </summary>
        public string DeepLKey { get; set; } = string.Empty;

        /// <summary>
        /// DeepL登録年月日
        /// </summary>
        public string RegDeepL { get; set; } = string.Empty;

        /// <summary>
        /// DeepL使用量
        /// </summary>
        public string CountDL { get; set; } = string.Empty;

        /// <summary>
        /// フォント名
        /// </summary>
        public string FontName { get; set; } = "Yu Gothic UI";

        /// <summary>
        /// フォントサイズ
        /// </summary>
        public int FontSize { get; set; } = 16;

        /// <summary>
        /// 表示言語
        /// </summary>
        public int LCID { get; set; } = 1033;

        /// <summary>
        /// 動作
        /// </summary>
        public bool Active { get; set; } = true;

        /// <summary>
        /// 使用回数
        /// </summary>
        string UsedHistory = string.Empty;

        /// <summary>
        /// DeepL使用回数
        /// </summary>
        string UsedDeepL = string.Empty;

        /// <summary>
        /// Google使用回数
        /// </summary>
        string UsedGoogle = string.Empty;

        /// <summary>
        /// 言語
        /// </summary>
        string Type = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Settings()
        {
        }

        /// <summary>
        /// 設定ファイルを保存
        /// </summary>
        public void SaveSetting()
        {
            // Indentation only changes the layout of the file; GetSettings acts only on Element
            // and EndElement nodes, so the whitespace it adds does not affect reading.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";

            string fileName = Path.Combine(App.WorkPath, _strFileName);
            // Any exception while creating or writing the file is swallowed here, so the caller
            // gets no sign that the save failed.
            try
            {
                // Disposing the writer at the end of the using block flushes the output and closes
                // the file.
                using (XmlWriter writer = XmlWriter.Create(fileName, settings))
                {
                    writer.WriteStartElement("Settings");
                    // This writes the running build's version number, not the Version field that
                    // was read in, so LoadSetting compares this value against 15 and 17 the next
                    // time it loads.
                    writer.WriteElementString("Version", string.Format("{0}", App.VerInfo.VersionNum));
                    writer.WriteElementString("MiniWindow", MiniWindow);
                    writer.WriteElementString("TextWindow", TextWindow);
                    writer.WriteElementString("ApiKey", ApiKey);
                    writer.WriteElementString("RegGoogle", RegGoogle);
                    writer.WriteElementString("CountGG", CountGG);
                    writer.WriteElementString("DeepLKey", DeepLKey);
                    writer.WriteElementString("RegDeepL", RegDeepL);
                    writer.WriteElementString("CountDL", CountDL);
                    writer.WriteElementString("FontName", FontName);
                    writer.WriteElementString("FontSize", string.Format("{0}", FontSize));
                    writer.WriteElementString("LCID", string.Format("{0}", LCID));
                    // A bool formatted this way is written as "True" or "False".
                    writer.WriteElementString("Active", string.Format("{0}", Active));
                    writer.WriteElementString("DeepLMode", string.Format("{0}", DeepLMode));
                    // VoiceParam goes inside Settings, after all the scalar values. Its child LCID
                    // elements share a name with the top-level LCID; they are kept apart only
                    // because GetSettings hands the whole VoiceParam subtree to ReadXmlVoice.
                    WriteXmlVoice(writer);
                    writer.WriteEndElement();
                }
            }
            catch
            {
                // エラー
            }
        }

        /// <summary>
        /// XMLファイルの書き込み
        /// </summary>
        /// <param name="writer"></param>
        void WriteXmlVoice(XmlWriter writer)
        {
            writer.WriteStartElement("VoiceParam");
            // Each entry is written as an LCID element followed by a sibling Voice element. The
            // pairing depends only on their order, and ReadXmlVoice relies on LCID coming before
            // its Voice.
            foreach (var vMenu in App.vMenuList)
            {
                writer.WriteElementString("LCID", vMenu.lcid.ToString());
                writer.WriteElementString("Voice", vMenu.voice.ToString());
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// 設定ファイルを読み込む
        /// </summary>
        /// <returns></returns>
        public void LoadSetting()
        {
            string fileName = Path.Combine(App.WorkPath, _strFileName);
            // If the file is missing or malformed, the catch below keeps whatever values were
            // already assigned before the failure (defaults for the rest) and skips the version
            // conversions.
            try
            {
                using (XmlReader reader = XmlReader.Create(fileName))
                {
                    // The first element found is the Settings root. GetSettings then reads
                    // everything up to the Settings end element, so this loop simply runs out
                    // afterwards.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            GetSettings(reader);
                        }
                    }
                }
            }
            catch
            {
                // 起動時初期値のフォントをセット
                FFamily = FontFamilyViewModel.Fonts.FirstOrDefault(x => FontName == x.Source) ?? new FontFamily(FontName);
                // Returning here skips the version conversions, but FFamily is still set from
                // FontName, either the default "Yu Gothic UI" or a value read before the failure.
                return;
            }

            // Version stays 0 when the file has no Version element, so such a file goes through
            // both conversions.
            if (Version < 15)
            {
                // 15未満の時は履歴から変換する
                if (!string.IsNullOrEmpty(UsedHistory))
                {
                    // UsedHistory takes precedence over UsedGoogle. If neither was present,
                    // ConvertHistory("") returns an empty string and overwrites any CountGG read
                    // from the file.
                    CountGG = ConvertHistory(UsedHistory);
                }
                else
                {
                    CountGG = ConvertHistory(UsedGoogle);
                }
                CountDL = ConvertHistory(UsedDeepL);
            }
            // If Type starts with neither "ja" nor "en", LCID keeps the value read from the file
            // or its default of 1033.
            if (Version < 17)
            {
                // Configの復帰
                if (Type.StartsWith("ja"))
                {
                    // 1041 and 1033 are the Windows LCIDs for Japanese (Japan) and English (United
                    // States).
                    LCID = 1041;
                }
                if (Type.StartsWith("en"))
                {
                    LCID = 1033;
                }
                // 読み上げの登録済みから検索する
                var check = App.vMenuList.Find(n => n.lcid == 1041);
                // This runs after ReadXmlVoice, so for these two languages TalkerJa and TalkerFo
                // replace any voice read from VoiceParam. They are 0 if their elements were
                // missing. Only entries already in the list are updated; nothing is added here.
                if (check != null)
                {
                    check.voice = TalkerJa;
                }
                check = App.vMenuList.Find(n => n.lcid == 1033);
                if (check != null)
                {
                    check.voice = TalkerFo;
                }
            }

            // フォント表示
            FFamily = FontFamilyViewModel.Fonts.FirstOrDefault(x => FontName == x.Source) ?? new FontFamily(FontName);
        }

        /// <summary>
        /// 履歴の読み込みを中間ファイル(Setting.xml)に以降する
        /// </summary>
        /// <param name="history"></param>
        /// <returns></returns>
        string ConvertHistory(string history)
        {
            // The input is expected to be the 8-character prefix "yyyy/MM/" followed by an integer
            // count. For "1234/56/78", strTag is "1234/56/", the remainder "78" parses, year is
            // 1234, month is 56, and the result is "1234-56-0178": the count follows "01" with no
            // separator.
            string strFormat = "yyyy/MM/";
            // The input must be longer than the 8-character prefix, so a prefix with no count
            // after it yields an empty string.
            if (strFormat.Length < history.Length)
            {
                string strTag = history.Substring(0, strFormat.Length);
                int check;
                if (int.TryParse(history.Substring(strFormat.Length), out check))
                {
                    // Only the four year characters and the two month characters are parsed. The
                    // separators at index 4 and 7 are not checked, and the month is not
                    // range-checked.
                    if (int.TryParse(strTag.Substring(0, 4), out int year) &&
                        int.TryParse(strTag.Substring(5, 2), out int month))
                    {
                        return $"{year:D4}-{month:D2}-01{check}";
                    }
                }
            }
            // If any check fails, an empty string is returned.
            return string.Empty;
        }

        /// <summary>
        /// 設定ファイルを読み込む
        /// </summary>
        /// <param name="reader"></param>
        void GetSettings(XmlReader reader)
        {
            // The reader starts on the Settings start element and moves forward until the Settings
            // end element, which returns control to LoadSetting. ReadString leaves the reader on
            // each child's end tag, and those end tags are not "Settings", so they are passed
            // over.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == "Settings")
                    {
                        break;
                    }
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Unknown element names match no case and are skipped. UsedHistory, UsedDeepL,
                    // UsedGoogle, Type, TalkerJa and TalkerFo are never written by SaveSetting;
                    // they are only read from older files for the conversions in LoadSetting.
                    switch (reader.Name)
                    {
                        case "Version":
                            // ファイルのバージョン
                            Version = Libs.CheckValue(reader.ReadString(), Version);
                            break;
                        case "MiniWindow":
                            // Miniウィンドウの場所情報
                            MiniWindow = Libs.CheckValue(reader.ReadString(), MiniWindow);
                            break;
                        case "TextWindow":
                            // Textウィンドウの場所情報
                            TextWindow = Libs.CheckValue(reader.ReadString(), TextWindow);
                            break;
                        case "ApiKey":
                            // Google用のAPIキー
                            ApiKey = Libs.CheckValue(reader.ReadString(), ApiKey);
                            break;
                        case "RegGoogle":
                            // Googleの登録年月日
                            RegGoogle = Libs.CheckValue(reader.ReadString(), RegGoogle);
                            break;
                        case "CountGG":
                            // Googleの使用量
                            CountGG = Libs.CheckValue(reader.ReadString(), CountGG);
                            break;
                        case "DeepLKey":
                            // DeepL用のAPIキー
                            DeepLKey = Libs.CheckValue(reader.ReadString(), DeepLKey);
                            break;
                        case "RegDeepL":
                            // DeepLの登録年月日
                            RegDeepL = Libs.CheckValue(reader.ReadString(), RegDeepL);
                            break;
                        case "CountDL":
                            // DeepLの使用量
                            CountDL = Libs.CheckValue(reader.ReadString(), CountDL);
                            break;
                        case "FontName":
                            FontName = Libs.CheckValue(reader.ReadString(), FontName);
                            break;
                        case "FontSize":
                            FontSize = Libs.CheckValue(reader.ReadString(), FontSize);
                            break;
                        case "LCID":
                            LCID = Libs.CheckValue(reader.ReadString(), LCID);
                            break;
                        case "Active":
                            Active = Libs.CheckValue(reader.ReadString(), Active);
                            break;
                        case "DeepLMode":
                            DeepLMode = Libs.CheckValue(reader.ReadString(), DeepLMode);
                            break;
                        case "VoiceParam":
                            if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                break;
                            }
                            // ReadXmlVoice reads up to the VoiceParam end element, so the LCID
                            // elements inside it never reach the top-level LCID case above.
                            ReadXmlVoice(reader);
                            break;
                        case "UsedHistory":
                            UsedHistory = Libs.CheckValue(reader.ReadString(), UsedHistory);
                            break;
                        case "UsedDeepL":
                            UsedDeepL = Libs.CheckValue(reader.ReadString(), UsedDeepL);
                            break;
                        case "UsedGoogle":
                            UsedGoogle = Libs.CheckValue(reader.ReadString(), UsedGoogle);
                            break;
                        case "Type":
                            Type = Libs.CheckValue(reader.ReadString(), Type);
                            break;
                        case "TalkerJa":
                            TalkerJa = Libs.CheckValue(reader.ReadString(), TalkerJa);
                            break;
                        case "TalkerFo":
                            TalkerFo = Libs.CheckValue(reader.ReadString(), TalkerFo);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// XMLから音声パラメーターを読み込む
        /// </summary>
        /// <param name="reader"></param>
        void ReadXmlVoice(XmlReader reader)
        {
            // The LCID read last is kept for the next Voice element; a Voice with no LCID before
            // it uses 0.
            int lcid = 0;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == "VoiceParam")
                    {
                        break;
                    }
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if ("LCID" == reader.Name)
                    {
                        lcid = Libs.CheckValue(reader.ReadString(), 0);
                    }
                    else if ("Voice" == reader.Name)
                    {
                        int voice = Libs.CheckValue(reader.ReadString(), 0);

                        // 言語から検索
                        var check = App.vMenuList.Find(n => n.lcid == lcid);
                        if (check == null)
                        {
                            // 保存データがなかったら新規で登録する
                            var culture = new CultureInfo(lcid, false);
                            LangData val = new LangData(lcid, "WORLD");
                            val.voice = voice;
                            val.name = culture.DisplayName;
                            // The pack URI loads a PNG compiled into the application's Resources
                            // folder, named by the new entry's res value.
                            val.image = new System.Windows.Media.Imaging.BitmapImage(new Uri($"pack://application:,,,/Resources/{val.res}.png"));
                            // Entries added here are written back by WriteXmlVoice on the next
                            // save, so the language stays in the file.
                            App.vMenuList.Add(val);
                        }
                        else
                        {
                            // リストに登録状態
                            check.voice = voice;
                        }
                    }
                }
            }
        }
    }
}
