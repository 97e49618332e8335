// Replacement for the maker's ControlLibrary (not to be had): version data and the About box.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;

namespace ControlLibrary
{
	public class VersionInfo
	{
		public VersionInfo(Assembly assembly)
		{
			var v = assembly.GetName().Version ?? new Version(0, 0, 0);
			VersionStr = $"{v.Major}.{v.Minor}.{v.Build}";
			VersionNum = v.Major * 10 + v.Minor;
		}

		public string VersionStr { get; }
		public int VersionNum { get; }
		public string Title { get; set; } = string.Empty;
		public string VectorUrl { get; set; } = string.Empty;
		public string Copyright { get; set; } = string.Empty;
		public ImageSource? IconImage { get; set; }
	}

	/// <summary>
	/// A small window with the icon, title, copyright and the URL as a link.
	/// </summary>
	public class AboutDialog : Window
	{
		public AboutDialog(VersionInfo info)
		{
			Title = info.Title;
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			var link = new Hyperlink(new Run(info.VectorUrl)) { NavigateUri = new Uri(info.VectorUrl) };
			link.RequestNavigate += (s, e) => Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
			var text = new StackPanel { Margin = new Thickness(8) };
			text.Children.Add(new TextBlock { Text = info.Title, FontWeight = FontWeights.Bold });
			text.Children.Add(new TextBlock { Text = info.Copyright });
			text.Children.Add(new TextBlock(link));
			var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(8) };
			panel.Children.Add(new Image { Source = info.IconImage, Width = 32, Height = 32, VerticalAlignment = VerticalAlignment.Top });
			panel.Children.Add(text);
			Content = panel;
		}

		// Shown modally, owned by the window of that handle, or by owner when given.
		public bool? Show3(nint hwnd, Window? owner)
		{
			if (owner != null)
				Owner = owner;
			else
				new WindowInteropHelper(this).Owner = hwnd;
			return ShowDialog();
		}
	}
}
