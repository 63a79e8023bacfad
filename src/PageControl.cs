using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace NorlaVan
{
	/// <summary>
	/// Shows a page of an issue: the base image with the foreground drawn over it. Out of zoom
	/// mode the page is fitted to the width, in zoom mode it is shown at full size.
	/// </summary>
	public class PageControl : System.Windows.Forms.Control
	{
		public Bitmap image;
		Bitmap foreground;
		Color foreground_tr_color = Color.White;

		public bool zoom_mode = false;
		int x_offset = 0;
		public int y_offset = 0;
		public ArrayList selected_regions = new ArrayList();

		public PageControl(PageViewer viewer)
		{
			BackColor = Color.White;
			// fills the viewer also where the viewer is not resized when it is shown
			Dock = DockStyle.Fill;
		}

		// every key, the arrows too, reaches the viewer
		protected override bool IsInputKey(Keys key)
		{
			return true;
		}

		public void SetImage(Bitmap b)
		{
			image = b;
			foreground = null;
			x_offset = 0;
			Invalidate();
		}

		public void SetForegraundImage(Bitmap b)
		{
			foreground = b;
			Invalidate();
		}

		public void SetForegroundTrColor(Color c)
		{
			foreground_tr_color = c;
			Invalidate();
		}

		public void setZoomMode(bool zoom)
		{
			// keeps the same part of the page at the top
			if (image != null && zoom != zoom_mode)
				y_offset = zoom ? y_offset * image.Width / Width : y_offset * Width / image.Width;
			zoom_mode = zoom;
			ScrollBy(0, 0);
		}

		public void ScrollUp()    { ScrollBy(0, -Height / 2); }
		public void ScrollDown()  { ScrollBy(0, Height / 2); }
		public void ScrollLeft()  { ScrollBy(-Width / 2, 0); }
		public void ScrollRight() { ScrollBy(Width / 2, 0); }

		// the page's size as it is shown
		Size PageSize()
		{
			if (image == null) return Size.Empty;
			if (zoom_mode) return image.Size;
			return new Size(Width, image.Height * Width / image.Width);
		}

		// keeps the view inside the page; fitted to the width, the page has no horizontal offset
		void ScrollBy(int dx, int dy)
		{
			Size s = PageSize();
			x_offset = Math.Max(0, Math.Min(x_offset + dx, s.Width - Width));
			y_offset = Math.Max(0, Math.Min(y_offset + dy, s.Height - Height));
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			if (image == null) return;

			Size s = PageSize();
			Rectangle r = new Rectangle(-x_offset, -y_offset, s.Width, s.Height);
			g.DrawImage(image, r);

			if (foreground != null)
			{
				ImageAttributes attr = new ImageAttributes();
				attr.SetColorKey(foreground_tr_color, foreground_tr_color);
				g.DrawImage(foreground, r, 0, 0, foreground.Width, foreground.Height, GraphicsUnit.Pixel, attr);
			}
		}
	}
}
