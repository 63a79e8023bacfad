/*
 * Shows ArticleText in a ViewerControl paired with its own vertical scroll bar, plus a menu item
 * that starts speech for the article. Callers set the public fields before the form loads, since
 * Load reads them. Resize keeps the viewer filling the client area to the left of the scroll bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorlaVan
{
	public partial class TextViewer : System.Windows.Forms.Form
	{
		public ViewerControl viewer;
		public string article_id = "";
		public string language = "en";
		public string ArticleText = "";
		public string issue_id = "";

		public TextViewer()
		{
			InitializeComponent();

			// The viewer is built here around sbViewer, after InitializeComponent, so it is added
			// to Controls and laid out by hand.
			viewer = new ViewerControl(sbViewer);

			viewer.BackColor = sbViewer.BackColor = Color.White;
			viewer.ForeColor = sbViewer.ForeColor = Color.Black;

			this.Controls.Add(viewer);

			TextViewer_Resize(null, null);
		}

		private void TextViewer_Load(object sender, System.EventArgs e)
		{
			// Disable speech if there is no article to play
			menuSpeech.Enabled = article_id.Length > 0;

			viewer.Focus();
			viewer.set_text(ArticleText);
		}

		private void menuClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void menuSpeech_Click(object sender, System.EventArgs e)
		{
			AlvaLin.startSpeechStream(issue_id, article_id, language);
		}

		private void TextViewer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Clears the viewer's content as the form closes.
			viewer.clear();
		}

		private void TextViewer_Resize(object sender, System.EventArgs e)
		{
			// viewer is null until the constructor creates it, and the scroll bar is positioned
			// either way.
			if (viewer != null)
			{
				viewer.Top = 0;
				viewer.Height = ClientSize.Height;
				viewer.Width = ClientSize.Width - sbViewer.Width;
				viewer.Left = 0;
			}

			sbViewer.Top = 0;
			sbViewer.Height = ClientSize.Height;
			sbViewer.Left = ClientSize.Width - sbViewer.Width;
		}
	}
}
