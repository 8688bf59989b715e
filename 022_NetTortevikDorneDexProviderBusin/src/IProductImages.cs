/*
 * Contract for a product's branding images: an icon, the Logo64 bitmap in both GDI+ and WPF forms,
 * and an optional WPF logo control.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Net.Tortevik.DorneDex.Provider.Business
{
	public interface IProductImages
	{
		Icon ApplicationIcon { get; }

		Bitmap Logo64 { get; }

		ImageSource Logo64Image { get; }

		ContentControl LogoControl { get; }

		IProductProvider ProductProvider { get; }
	}
}
