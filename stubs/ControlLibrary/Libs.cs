// Replacement for the maker's ControlLibrary (not to be had): start-up, settings and web helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ControlLibrary
{
	public static class Libs
	{
		static readonly HttpClient Http = new HttpClient();

		// A Store install runs from a WindowsApps folder and keeps its files in the package's
		// LocalState folder.
		public static bool GetStoreLocal(string exePath, string family, out string storePath)
		{
			storePath = string.Empty;
			if (!exePath.Contains(Path.DirectorySeparatorChar + "WindowsApps" + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				return false;
			storePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", family, "LocalState");
			return true;
		}

		// The switches; an argument that starts with prefix gives url as its rest, and the words of
		// that rest join the switches.
		public static string[] ArgumentSplit(string[] args, string prefix, out string url)
		{
			url = string.Empty;
			var list = new List<string>();
			foreach (string arg in args)
			{
				if (arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				{
					url = Uri.UnescapeDataString(arg.Substring(prefix.Length));
					list.AddRange(url.Split(' ', StringSplitOptions.RemoveEmptyEntries));
				}
				else
					list.Add(arg);
			}
			return list.ToArray();
		}

		public static void CopyModuleIcon(string path, string packUri, bool overwrite)
		{
			if (File.Exists(path) && !overwrite)
				return;
			using var src = Application.GetResourceStream(new Uri(packUri)).Stream;
			Directory.CreateDirectory(Path.GetDirectoryName(path)!);
			using var dst = File.Create(path);
			src.CopyTo(dst);
		}

		// The text as the current value's type; current where the text is empty or does not convert.
		public static string CheckValue(string text, string current) => string.IsNullOrEmpty(text) ? current : text;

		public static int CheckValue(string text, int current) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : current;

		public static bool CheckValue(string text, bool current) => bool.TryParse(text, out bool v) ? v : current;

		// POSTs data form-encoded and returns the body; throws on failure.
		public static async Task<string> GetHtmlData(string url, Dictionary<string, string> data, Dictionary<string, string>? header)
		{
			using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(data) };
			foreach (var h in header ?? new Dictionary<string, string>())
				request.Headers.TryAddWithoutValidation(h.Key, h.Value);
			using var response = await Http.SendAsync(request);
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsStringAsync();
		}
	}

	public static class AssemblyData
	{
		// Setting.xml lives here: the Store's folder when set, else the assembly's.
		public static string GetFilePath(Assembly assembly, string storePath)
		{
			if (!string.IsNullOrEmpty(storePath))
			{
				Directory.CreateDirectory(storePath);
				return storePath;
			}
			return Path.GetDirectoryName(assembly.Location) ?? AppContext.BaseDirectory;
		}
	}

	public static class Lang
	{
		// With a name, that culture becomes the thread's and the default one; returns the UI
		// culture in use.
		public static CultureInfo SetCultureInfo(string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				var ci = new CultureInfo(name);
				Thread.CurrentThread.CurrentCulture = ci;
				Thread.CurrentThread.CurrentUICulture = ci;
				CultureInfo.DefaultThreadCurrentCulture = ci;
				CultureInfo.DefaultThreadCurrentUICulture = ci;
			}
			return CultureInfo.CurrentUICulture;
		}

		public static bool isJapan => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja";
	}

	/// <summary>
	/// One running copy: a named mutex of the key.
	/// </summary>
	public class CurrentApp
	{
		Mutex? _mutex;

		// False when another running copy holds the mutex. The title and flag are the original's
		// options for bringing that copy forward, which this replacement does not do.
		public bool CheckCurrent(string key, string title, bool flag)
		{
			_mutex = new Mutex(true, key, out bool createdNew);
			if (createdNew)
				return true;
			_mutex.Dispose();
			_mutex = null;
			return false;
		}

		public void Close()
		{
			_mutex?.ReleaseMutex();
			_mutex?.Dispose();
			_mutex = null;
		}
	}
}
