// Replacement for the maker's ControlLibrary (not to be had): view models.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace ControlLibrary
{
	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler? PropertyChanged;

		public void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	}

	/// <summary>
	/// The system's font families, by name.
	/// </summary>
	public class FontFamilyViewModel : ViewModelBase
	{
		public static List<FontFamily> Fonts { get; } = System.Windows.Media.Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToList();

		public List<FontFamily> FontList => Fonts;
	}
}
