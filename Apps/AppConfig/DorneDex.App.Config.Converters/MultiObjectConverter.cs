using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace DorneDex.App.Config.Converters
{
	/// <summary>
	/// Maps a value to a new object (a view) of the type its item names; a value without an item
	/// gives null.
	/// </summary>
	[ContentProperty(nameof(Items))]
	public class MultiObjectConverter : IValueConverter
	{
		public Collection<MultiObjectConverterItem> Items { get; } = new Collection<MultiObjectConverterItem>();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var item = Items.FirstOrDefault(x => Equals(x.Value, value));
			return item?.Type == null ? null : Activator.CreateInstance(item.Type);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
