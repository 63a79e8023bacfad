/*
 * Checks that the main window and the text viewer hand the right address to the phone's browser
 * and media player. Each test starts a program through a menu item or a key, then compares the
 * line that program writes to its log under /windows with the expected URL.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace NorlaVan.Tests
{
	/// <summary>
	/// The phone's browser and media player are the stand-ins in stubs/windows, reached as \windows.
	/// </summary>
	public class DeviceProgramsTests : ProgramTest
	{
		/// <summary>
		/// The log is deleted first so that a log from an earlier run can't satisfy the wait. The
		/// wait ends only when the log ends with a newline, so the line is read only once it is
		/// complete.
		/// </summary>
		static string Started(string program, MethodInvoker action)
		{
			string log = "/windows/" + program + ".log";
			File.Delete(log);
			action();
			WaitFor(() => File.Exists(log) && File.ReadAllText(log).EndsWith("\n"));
			return File.ReadAllText(log).Trim();
		}

		[Fact]
		public void OnlineOpensTheBrowserOnTheServicesAddress()
		{
			Settings("City News=1");
			AlvaLin main = StartMain();
			Assert.Equal("http://web.example/CityNews",
				Started("iexplore", () => Field<MenuItem>(main, "menuOnLine").MenuItems[0].PerformClick()));
		}

		[Fact]
		public void ViewOnlineOpensThePlayerOnTheIssue()
		{
			Settings("City News=1");
			WriteIssue();
			AlvaLin main = StartMain();
			// Right moves the stored issue's marked action from view (code 0) to view online (code
			// 1), so Enter starts the player rather than the page viewer.
			Key(main, Keys.Right);
			Assert.Equal("http://web.example/CityNews/pressdisplay/services/mr.ashx?issue=TEST2026030500000000031001",
				Started("wmplayer", () => Key(main, Keys.Return)));
		}

		[Fact]
		public void SpeechOpensThePlayerOnTheArticle()
		{
			Settings("City News=1");
			WriteIssue();
			AlvaLin main = StartMain();
			// The PageViewer handler opens the first article, which brings up the TextViewer. The
			// TextViewer handler's speech item starts the player. Each handler closes its own
			// form.
			string line = Started("wmplayer", () =>
			{
				using (new Driver()
					.When<PageViewer>(pv =>
					{
						Field<MenuItem>(pv, "menuArticles").MenuItems[0].PerformClick();
						pv.Close();
					})
					.When<TextViewer>(tv =>
					{
						Menu(tv, "menuSpeech");
						tv.Close();
					}))
					Key(main, Keys.Return);
			});
			Assert.Equal("http://www.newsservice.example/pressdisplay/services/mr.ashx?issue=TEST2026030500000000031001&articleId=G1", line);
		}
	}
}
