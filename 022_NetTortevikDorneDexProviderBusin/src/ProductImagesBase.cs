/*
 * Base for a product's images: subclasses supply the icon and the Logo64 bitmap, and this class
 * converts that bitmap into a WPF ImageSource.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Net.Tortevik.DorneDex.Provider.Business
{
	public abstract class ProductImagesBase : IProductImages
	{
		public IProductProvider ProductProvider { get; }

		public abstract Icon ApplicationIcon { get; }

		public abstract Bitmap Logo64 { get; }

		public ImageSource Logo64Image
		{
			get
			{
				// Each read calls Logo64 again and builds a new BitmapSource from a new GDI bitmap
				// handle, using no palette and the whole bitmap area.
				return Imaging.CreateBitmapSourceFromHBitmap(this.Logo64.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			}
		}

		public virtual ContentControl LogoControl
		{
			get
			{
				// Null by default, meaning no logo control; a subclass overrides this to provide
				// one.
				return null;
			}
		}

		protected ProductImagesBase(IProductProvider productProvider)
		{
			this.ProductProvider = productProvider;
		}
	}
}
