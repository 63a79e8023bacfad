/*
 * Follows an issue from the main list into the page viewer, and from its articles menu into the
 * text viewer. Checks the page images, the read marking, the article text and the cut-out of the
 * image region.
 */
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace NorlaVan.Tests
{
	public class PageViewerTests : ProgramTest
	{
		[Fact]
		public void ViewShowsTheFirstPageAndTurnsToTheNext()
		{
			Settings("City News=1");
			string file = WriteIssue();
			AlvaLin main = StartMain();
			ArrayList colours = new ArrayList();
			using (new Driver().When<PageViewer>(pv =>
			{
				PageControl page = Field<PageControl>(pv, "page");
				// The same pixel is read before and after Right, to show that the page image
				// changed to the next page.
				colours.Add(page.image.GetPixel(50, 75).ToArgb());
				// The page fills the viewer's client area.
				colours.Add(page.Size == pv.ClientSize);
				Key(pv, Keys.Right);
				colours.Add(page.image.GetPixel(50, 75).ToArgb());
				pv.Close();
			}))
				Key(main, Keys.Return);

			Assert.Equal(new object[] { Color.Red.ToArgb(), true, Color.Blue.ToArgb() }, colours.ToArray());
			Assert.True(File.Exists(file + "r"));	// marked read
		}

		// whether the text viewer has laid out the word
		static bool Placed(ViewerControl viewer, string word)
		{
			// Reads the word list under the viewer's lock. A word counts as laid out once its x is
			// not negative.
			lock (viewer)
				foreach (object w in Field<ArrayList>(viewer, "words"))
					if (Field<string>(w, "word") == word)
						return Field<short>(w, "x") >= 0;
			return false;
		}

		[Fact]
		public void ArticleGivesTheTextViewerItsTextAndTheRegionsImage()
		{
			Settings("City News=1");
			WriteIssue();
			AlvaLin main = StartMain();
			ArrayList seen = new ArrayList();
			using (new Driver()
				.When<PageViewer>(pv =>
				{
					seen.Add(Field<PageControl>(pv, "page").image);
					Field<MenuItem>(pv, "menuArticles").MenuItems[0].PerformClick();
					pv.Close();
				})
				.When<TextViewer>(tv =>
				{
					seen.Add(tv.ArticleText);
					// Waits until the layout has placed "body" before any key is pressed or any
					// image is read.
					WaitFor(() => Placed(tv.viewer, "body"));
					// the arrows scroll the short text to its ends and stop there
					foreach (Keys key in new Keys[] { Keys.Up, Keys.Right, Keys.Down, Keys.Left })
						Key(tv.viewer, key);
					foreach (object image in Field<ArrayList>(tv.viewer, "images"))
						seen.Add(new object[] { Field<Image>(image, "bitmap"), Field<Rectangle>(image, "src_rect") });
					tv.Close();
				}))
				Key(main, Keys.Return);

			// Three entries: the page image, the article text and one image entry. The image entry
			// must hold the page's own bitmap, with the region scaled by 100/200: 20, 40, 100 and
			// 80 become 10, 20, 50 and 40.
			Assert.Equal(3, seen.Count);
			// Carriage returns are removed so the comparison holds for either line ending.
			Assert.Equal("<b>Test article</b>\nBy Tester\nArticle body text\n", ((string)seen[1]).Replace("\r", ""));
			// the Image region 20 40 100 80 of a 200-wide page rect, cut from the 100-pixel page image
			Assert.Equal(new object[] { seen[0], new Rectangle(10, 20, 50, 40) }, (object[])seen[2]);
		}
	}
}
