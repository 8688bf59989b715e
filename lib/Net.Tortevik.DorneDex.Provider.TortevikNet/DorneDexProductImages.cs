using System.Drawing;
using System.Drawing.Drawing2D;
using Net.Tortevik.DorneDex.Provider.Business;

namespace Net.Tortevik.DorneDex.Provider.TortevikNet
{
	/// <summary>
	/// The product's artwork, drawn: a blue rounded square with the letters "DD".
	/// </summary>
	public class DorneDexProductImages : ProductImagesBase
	{
		private Bitmap _logo64;

		private Icon _applicationIcon;

		public DorneDexProductImages(IProductProvider productProvider)
			: base(productProvider)
		{
		}

		public override Bitmap Logo64
		{
			// Drawn once on first use; the same Bitmap is returned afterwards.
			get { return _logo64 ?? (_logo64 = Draw(64)); }
		}

		public override Icon ApplicationIcon
		{
			// The icon is made from a 32-pixel drawing's HICON and cached like the logo.
			get { return _applicationIcon ?? (_applicationIcon = Icon.FromHandle(Draw(32).GetHicon())); }
		}

		private static Bitmap Draw(int size)
		{
			var bitmap = new Bitmap(size, size);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (var path = new GraphicsPath())
			using (var brush = new SolidBrush(Color.FromArgb(0x1F, 0x6F, 0xB5)))
			using (var font = new Font(FontFamily.GenericSansSerif, size * 0.36f, FontStyle.Bold, GraphicsUnit.Pixel))
			using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
			{
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				// Each corner arc fits an r×r box, so the corner radius is r/2: at 64, r = 16 and
				// radius 8. The "- 1" keeps the right and bottom arcs inside the last pixel, 63.
				int r = size / 4;
				path.AddArc(0, 0, r, r, 180, 90);
				path.AddArc(size - r - 1, 0, r, r, 270, 90);
				path.AddArc(size - r - 1, size - r - 1, r, r, 0, 90);
				path.AddArc(0, size - r - 1, r, r, 90, 90);
				path.CloseFigure();
				graphics.FillPath(brush, path);
				graphics.DrawString("DD", font, Brushes.White, new RectangleF(0, 0, size, size), format);
			}
			return bitmap;
		}
	}
}
