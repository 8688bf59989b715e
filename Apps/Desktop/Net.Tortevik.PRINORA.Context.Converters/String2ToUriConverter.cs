using System;
using System.Globalization;
using System.Windows.Data;

namespace Net.Tortevik.PRINORA.Context.Converters
{
	/// <summary>
	/// Joins a page address (a Uri or its text) and the tracking parameters (utm, "a=b&amp;c=d")
	/// into one absolute Uri: the parameters are added to the address's query. Anything that
	/// makes no absolute address converts to null.
	/// </summary>
	public class String2ToUriConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values == null || values.Length == 0)
			{
				return null;
			}
			var uri = values[0] as Uri;
			if (uri == null && !(values[0] is string text && Uri.TryCreate(text, UriKind.Absolute, out uri)))
			{
				return null;
			}
			if (!uri.IsAbsoluteUri)
			{
				return null;
			}
			var utm = (values.Length > 1 ? values[1] as string : null)?.Trim().TrimStart('?', '&');
			if (string.IsNullOrEmpty(utm))
			{
				return uri;
			}
			var builder = new UriBuilder(uri);
			var query = builder.Query.TrimStart('?');
			builder.Query = string.IsNullOrEmpty(query) ? utm : query + "&" + utm;
			return builder.Uri;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
