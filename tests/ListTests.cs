/*
 * Drives the main window's rows through keys: a stored issue's row and its delete action, a queued
 * message listed ahead of it, and the selection moved by the arrows, including after a refresh and
 * down to the last of many rows.
 */
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace NorlaVan.Tests
{
	public class ListTests : ProgramTest
	{
		[Fact]
		public void StoredIssueIsListedAndItsDeleteActionRemovesIt()
		{
			Settings("City News=1");
			string file = WriteIssue();
			AlvaLin main = StartMain();
			Panel rows = Field<Panel>(main, "pMainScroll");
			ItemControl row = (ItemControl)rows.Controls[0];
			Assert.Equal(new object[] { 1, "Test Times", "05-Mar-26" }, new object[] { rows.Controls.Count, row.line1, row.line2 });

			ArrayList texts = new ArrayList();
			using (new Driver().Answer("Yes", texts))
			{
				Key(main, Keys.Left);	// from view, round to delete
				Key(main, Keys.Return);
			}
			Assert.Equal("Are you sure you want to delete 'Test Times' 05-Mar-26 ?", texts[0]);
			Assert.False(File.Exists(file));
			Assert.Empty(rows.Controls);
		}

		[Fact]
		public void QueuedIssueComesFirstAndIsDroppedByItsOnlyAction()
		{
			Settings("City News=1");
			WriteIssue();
			// Options.init runs before Options.queue_folder is used, so the message file lands in
			// that folder. The file is written with flash.
			Options.init();
			Message m = new Message();
			m.id = 7;
			m.service_name = "City News";
			m.parameters["title"] = "City Daily";
			m.parameters["issue-id"] = "CTDL2026121200000000011001";
			m.message_file_name = Path.Combine(Options.queue_folder, "7.xml");
			m.flash();
			Options.services.Clear();

			AlvaLin main = StartMain();
			Panel rows = Field<Panel>(main, "pMainScroll");
			ItemControl row = (ItemControl)rows.Controls[0];
			// Two rows, with the queued message first. Its second line is the date taken from its
			// issue id, followed by "Waiting...".
			Assert.Equal(new object[] { 2, "City Daily", "12-Dec-26 Waiting..." }, new object[] { rows.Controls.Count, row.line1, row.line2 });

			// Enter runs the queued row's only action. Answering Yes removes its message file and
			// leaves the stored issue as the first row.
			using (new Driver().Answer("Yes", new ArrayList()))
				Key(main, Keys.Return);
			Assert.False(File.Exists(m.message_file_name));
			Assert.Equal("Test Times", ((ItemControl)rows.Controls[0]).line1);
		}

		[Fact]
		public void ArrowsMoveTheSelectionWhileARowHasTheFocusAlsoAfterTheListIsRefreshed()
		{
			Settings("City News=1");
			string file = WriteIssue();
			// A copy with another day in its name gives the list a second row.
			File.Copy(file, file.Replace("05-Mar", "06-Mar"));
			AlvaLin main = StartMain();
			// The focus is on a row, not on the window. The arrows still reach the window's key
			// handling because ItemControl treats every key as input.
			Field<Panel>(main, "pMainScroll").Controls[0].Focus();

			Press(Keys.Down);
			Assert.Equal(1, Field<int>(main, "file_index"));
			main.Invoke(main.ListUpdateDelegate);	// as a download's end refreshes it
			// Up after the refresh checks that the rebuilt rows still pass the arrows on.
			Press(Keys.Up);
			Assert.Equal(0, Field<int>(main, "file_index"));
		}

		[Fact]
		public void LastIssueSelectedWithTheKeysShowsWholeInTheWindow()
		{
			Settings("City News=1");
			string file = WriteIssue();
			// Eleven copies, days 10 to 20, plus the original make twelve rows.
			for (int day = 10; day < 21; day++)
				File.Copy(file, file.Replace("05-Mar", day + "-Mar"));
			AlvaLin main = StartMain();
			Panel rows = Field<Panel>(main, "pMainScroll");
			// Down is pressed one time fewer than the row count, which moves the selection from
			// row 0 to the last row.
			for (int i = 1; i < rows.Controls.Count; i++)
				Key(main, Keys.Down);

			Control row = rows.Controls[Field<int>(main, "file_index")];
			Assert.Equal(rows.Controls.Count - 1, Field<int>(main, "file_index"));
			// Compared in screen coordinates because the row's own bounds are relative to the
			// scrolling panel.
			Assert.True(main.RectangleToScreen(main.ClientRectangle).Contains(row.RectangleToScreen(row.ClientRectangle)));
		}
	}
}
