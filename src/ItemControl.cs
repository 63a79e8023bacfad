using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorlaVan
{
	/// <summary>
	/// One row of the main list: a queued download (message set) or a stored issue (file set).
	/// Selected, it shows the icons of its actions with the one Enter runs marked.
	/// </summary>
	public class ItemControl : System.Windows.Forms.Control
	{
		public static int HEIGHT = 36;
		const int ICON = 16;

		public Bitmap image;
		public string line1 = "";
		public string line2 = "";
		public string file;
		public Message message;
		// action codes: 0 view, 1 view online, 2 delete
		public int[] actions = new int[0];
		public int action_index = 0;

		bool selected = false;

		// the arrows reach the main window's KeyDown, whichever row has the focus
		protected override bool IsInputKey(Keys key)
		{
			return true;
		}

		public void select(bool v)
		{
			selected = v;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(selected ? SystemColors.Highlight : Color.Gainsboro);
			Brush brush = new SolidBrush(selected ? SystemColors.HighlightText : Color.Black);

			if (image != null)
				g.DrawImage(image, 2, 2);

			Font bold = new Font(Font.Name, Font.Size, FontStyle.Bold);
			g.DrawString(line1, bold, brush, 38, 2);
			g.DrawString(line2, Font, brush, 38, 19);
			bold.Dispose();
			brush.Dispose();

			if (selected)
			{
				ImageList il = AlvaLin.reader.ilActions;
				int x = Width - actions.Length * (ICON + 4);
				for (int i = 0; i < actions.Length; i++)
				{
					il.Draw(g, x + i * (ICON + 4), 19, actions[i]);
					if (i == action_index)
						g.DrawRectangle(Pens.Black, x + i * (ICON + 4) - 2, 17, ICON + 3, ICON + 3);
				}
			}
		}
	}
}
