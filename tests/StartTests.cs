/*
 * Starts the main window from settings that name two services, then checks its service box and the
 * issue list under it. The list follows the box's choice, so the stored City News issue shows only
 * once the first service is chosen.
 */
using System.Windows.Forms;
using Xunit;

namespace NorlaVan.Tests
{
	public class StartTests : ProgramTest
	{
		[Fact]
		public void MainWindowListsTheServicesOfTheSettingsFile()
		{
			Settings("City News=1", "Country Press=2");
			AlvaLin main = StartMain();

			ComboBox box = Field<ComboBox>(main, "cbService");
			Assert.Equal(new object[] { "City News", "Country Press" }, new object[] { box.Items[0], box.Items[1] });
			Assert.Equal(2, box.Items.Count);
			Assert.Equal(main.Width, Field<Panel>(main, "pControl").Width);
		}

		[Fact]
		public void ListShowsTheIssuesOfTheServiceChosenInTheBox()
		{
			Settings("City News=1", "Country Press=2");
			WriteIssue();
			AlvaLin main = StartMain();
			Panel rows = Field<Panel>(main, "pMainScroll");
			Assert.Empty(rows.Controls);	// the last service is chosen at start

			// The assertion follows without pumping, so changing the selection refills the rows
			// synchronously.
			Field<ComboBox>(main, "cbService").SelectedIndex = 0;
			Assert.Equal("Test Times", ((ItemControl)rows.Controls[0]).line1);
		}
	}
}
