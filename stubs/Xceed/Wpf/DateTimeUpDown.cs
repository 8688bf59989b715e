// Stand-in for Xceed's WPF toolkit DateTimeUpDown (the toolkit is not served on NuGet): only what
// the desktop app uses (Value, IsReadOnly), a plain control holding the date and time.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
	public class DateTimeUpDown : Control
	{
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
			nameof(Value), typeof(DateTime?), typeof(DateTimeUpDown),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
			nameof(IsReadOnly), typeof(bool), typeof(DateTimeUpDown), new PropertyMetadata(false));

		public DateTime? Value
		{
			get { return (DateTime?)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}
	}
}
