// Replacement for the maker's ControlLibrary (not to be had): the controls that the windows use.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace ControlLibrary
{
	/// <summary>
	/// A button that shows the Image of its DataContext.
	/// </summary>
	public class ImageButton : Button
	{
		bool _isCollapsed;

		public ImageButton()
		{
			var image = new Image { Width = 16, Height = 16 };
			image.SetBinding(Image.SourceProperty, new Binding("Image"));
			Content = image;
			IsEnabledChanged += (s, e) => UpdateVisibility();
		}

		// When true, the button is collapsed while it is disabled.
		public bool IsCollapsed
		{
			get => _isCollapsed;
			set { _isCollapsed = value; UpdateVisibility(); }
		}

		void UpdateVisibility() => Visibility = _isCollapsed && !IsEnabled ? Visibility.Collapsed : Visibility.Visible;
	}

	public class CrossButton : Button
	{
		public CrossButton()
		{
			Content = "✕";
			Padding = new Thickness(4, 0, 4, 0);
		}
	}

	public class HighlightableMenuItem : MenuItem
	{
	}

	/// <summary>
	/// A progress bar and a text while running, collapsed otherwise.
	/// </summary>
	public class ProgressIndicator : StackPanel
	{
		readonly ProgressBar _bar = new ProgressBar { Height = 8, Margin = new Thickness(8) };
		readonly TextBlock _text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };

		public ProgressIndicator()
		{
			VerticalAlignment = VerticalAlignment.Center;
			Children.Add(_bar);
			Children.Add(_text);
			Visibility = Visibility.Collapsed;
		}

		public bool IsRunning
		{
			get => Visibility == Visibility.Visible;
			set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
		}

		public bool IsIndeterminate
		{
			get => _bar.IsIndeterminate;
			set => _bar.IsIndeterminate = value;
		}

		public string LoadingText
		{
			get => _text.Text;
			set => _text.Text = value;
		}
	}

	public class FontChangedEventArgs : EventArgs
	{
		public FontFamily FF { get; }

		public FontChangedEventArgs(FontFamily ff) => FF = ff;
	}

	/// <summary>
	/// The system's font families, each in its own face; a pick raises EventFontChanged.
	/// </summary>
	public class FontListBox : ListBox
	{
		public event EventHandler<FontChangedEventArgs>? EventFontChanged;

		public FontListBox()
		{
			DataContext = new FontFamilyViewModel();
			SetBinding(ItemsSourceProperty, new Binding(nameof(FontFamilyViewModel.FontList)));
			var face = new FrameworkElementFactory(typeof(TextBlock));
			face.SetBinding(TextBlock.TextProperty, new Binding(nameof(FontFamily.Source)));
			face.SetBinding(TextBlock.FontFamilyProperty, new Binding());
			ItemTemplate = new DataTemplate { VisualTree = face };
			SelectionChanged += (s, e) =>
			{
				if (SelectedItem is FontFamily ff)
					EventFontChanged?.Invoke(this, new FontChangedEventArgs(ff));
			};
		}

		public void FirstSelect(string name)
		{
			SelectedItem = Items.OfType<FontFamily>().FirstOrDefault(f => f.Source == name);
			if (SelectedItem != null)
				ScrollIntoView(SelectedItem);
		}

		public void ChangeTheme(bool dark)
		{
			Background = dark ? new SolidColorBrush(Color.FromRgb(0x25, 0x25, 0x26)) : Brushes.White;
			Foreground = dark ? Brushes.White : Brushes.Black;
		}
	}

	public static class MsgBox
	{
		// Shows message on target in those colours, closed after milliseconds.
		public static void PopupTip(UIElement target, string message, Color foreground, Color background, PlacementMode placement, int milliseconds, double fontSize = 14)
		{
			var popup = new Popup
			{
				PlacementTarget = target,
				Placement = placement,
				AllowsTransparency = true,
				Child = new Border
				{
					Background = new SolidColorBrush(background),
					BorderBrush = new SolidColorBrush(foreground),
					BorderThickness = new Thickness(1),
					Padding = new Thickness(8, 4, 8, 4),
					Child = new TextBlock { Text = message, Foreground = new SolidColorBrush(foreground), FontSize = fontSize },
				},
			};
			var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
			timer.Tick += (s, e) =>
			{
				timer.Stop();
				popup.IsOpen = false;
			};
			popup.IsOpen = true;
			timer.Start();
		}
	}
}
