// Replacement for the maker's ControlLibrary (not to be had): read-aloud through SAPI voices
// (System.Speech).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows.Controls;

namespace ControlLibrary
{
	public class SapiTalk
	{
		public class TalkInfo
		{
			public string Name { get; set; } = string.Empty;
		}

		readonly SpeechSynthesizer? _synth;
		Dictionary<int, TalkInfo> _talkers = new Dictionary<int, TalkInfo>();

		public SapiTalk()
		{
			try { _synth = new SpeechSynthesizer(); }
			catch (Exception) { _synth = null; }
		}

		// A synthesizer could be made.
		public bool Enable => _synth != null;

		// The voice menu's caption.
		public object? Tag { get; set; }

		public bool Talk { get; set; }

		// The voice in use: a key of the list that Talkers returns.
		public int AvatorNo { get; set; }

		// The installed voices whose language, as a hex LCID, is code; AvatorNo becomes voice when
		// listed, else the first.
		public Dictionary<int, TalkInfo> Talkers(string code, int voice)
		{
			_talkers = new Dictionary<int, TalkInfo>();
			foreach (var v in _synth?.GetInstalledVoices() ?? Enumerable.Empty<InstalledVoice>())
			{
				if (v.Enabled && string.Equals(v.VoiceInfo.Culture.LCID.ToString("X", CultureInfo.InvariantCulture), code, StringComparison.OrdinalIgnoreCase))
					_talkers.Add(_talkers.Count, new TalkInfo { Name = v.VoiceInfo.Name });
			}
			AvatorNo = _talkers.ContainsKey(voice) ? voice : 0;
			return _talkers;
		}

		// A context menu on the button: one checkable item a voice, a pick sets AvatorNo.
		public void SetPopupMenu(Button button, Dictionary<int, TalkInfo> list)
		{
			var menu = new ContextMenu();
			if (Tag != null)
				menu.Items.Add(new MenuItem { Header = Tag, IsEnabled = false });
			foreach (var talker in list)
			{
				var item = new MenuItem { Header = talker.Value.Name, IsCheckable = true, IsChecked = talker.Key == AvatorNo, Tag = talker.Key };
				item.Click += (s, e) =>
				{
					AvatorNo = talker.Key;
					foreach (var other in menu.Items.OfType<MenuItem>())
						other.IsChecked = Equals(other.Tag, AvatorNo);
				};
				menu.Items.Add(item);
			}
			button.ContextMenu = menu;
		}

		public void Readaloud(string text)
		{
			if (_synth == null || !Talk || !_talkers.TryGetValue(AvatorNo, out var talker))
				return;
			_synth.SelectVoice(talker.Name);
			_synth.SpeakAsync(text);
		}

		public void SpeakAsyncCancelAll() => _synth?.SpeakAsyncCancelAll();
	}
}
