/*
 * Holds two small data types. VoiceTalk wraps a SapiTalk and, only when speech is enabled, fetches
 * the talkers for a language and turns talking on if any exist. LangData pairs an LCID with the
 * resource key of its icon, plus a display name and image that App fills in.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

using ControlLibrary;
using Translate.Properties;
using System.Windows.Media.Imaging;

namespace Translate
{
	public class VoiceTalk
	{
		public SapiTalk STalk { get; private set; } = new SapiTalk();
		public Dictionary<int, SapiTalk.TalkInfo>? vTalkList { get; private set; }

		public VoiceTalk(string lan, int talker)
		{
			if (STalk.Enable)
			{
				STalk.Tag = Resources.Voice;
				vTalkList = STalk.Talkers(lan, talker);
				// If STalk.Enable is false, vTalkList stays null and Talk is left unchanged.
				STalk.Talk = 0 < vTalkList.Count;
			}
		}
	}

	public class LangData
	{
		public int lcid { get; set; }
		public int voice { get; set; }
		public BitmapImage? image { get; set; }
		public string name { get; set; } = string.Empty;
		public string res { get; set; } = string.Empty;

		public LangData(int id, string re = "WORLD")
		{
			lcid = id;
			res = re;
		}
	}
}
