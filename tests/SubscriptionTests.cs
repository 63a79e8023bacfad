/*
 * Drives File > Order/Subscribe through the title list, the title's settings form and the closing
 * message box. It then checks what the delivery service recorded, what was downloaded and what the
 * form keeps after a refused change. Each test registers a device before writing the settings, so
 * the program starts with an activation number the service knows. The Subscription helper answers
 * the three forms in order and returns the titles that the list showed.
 */
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace NorlaVan.Tests
{
	public class SubscriptionTests : ProgramTest
	{
		// File > Order/Subscribe, the title at index opened and set, then OK and its summary box
		ArrayList Subscription(AlvaLin main, int index, bool automatic, bool latest)
		{
			ArrayList titles = new ArrayList();
			using (new Driver()
				.When<SubscriptionForm>(f =>
				{
					ListView list = Field<ListView>(f, "list");
					foreach (ListViewItem li in list.Items)
						titles.Add(li.Text);
					// Only the row at index is selected, so the activation opens that title; with
					// index 1 that is City Evening, the issue the first test then waits for.
					for (int i = 0; i < titles.Count; i++)
						list.Items[i].Selected = i == index;
					// OnItemActivate is raised directly with null event args, which stands in for
					// activating the selected row.
					Raise(list, "OnItemActivate", null);
					Menu(f, "menuOK");
				})
				.When<SubscribeTitleForm>(f =>
				{
					f.cbAutomatic.Checked = automatic;
					f.cbLatest.Checked = latest;
					Menu(f, "menuOK");
				})
				.Answer("OK", new ArrayList()))
				Menu(main, "menuOrderSubscribe");
			return titles;
		}

		[Fact]
		public void OrderedLatestIssueIsSentAndDownloaded()
		{
			Settings("City News=" + Register("City News"));
			AlvaLin main = StartMain();
			ArrayList titles = Subscription(main, 1, false, true);

			// the first country, Norway, is chosen; its titles are listed
			Assert.Equal(new object[] { "City Daily", "City Evening" }, titles.ToArray());
			string file = Path.Combine(downloads, "CityNews", "City Evening 11-Dec-26.npf");
			WaitFor(() => File.Exists(file));
		}

		[Fact]
		public void SubscribingAloneOrdersNothingAndLeavesTheOtherTitles()
		{
			string activation = Register("City News");
			Settings("City News=" + activation);
			AlvaLin main = StartMain();
			Subscription(main, 0, true, false);

			// Subscribing without asking for the latest issue leaves no delivery message for the
			// device.
			Assert.Null(Post("get-messages", activation, "").SelectSingleNode("//message"));
			// Only CTDL, the title at index 0, is marked subscribed, and the next query checks
			// that no other title is.
			Assert.Equal("1", Post("get-titles", activation, "").SelectSingleNode("//newspaper[@cid='CTDL']/@subscribed").Value);
			Assert.Empty(Post("get-titles", activation, "").SelectNodes("//newspaper[@cid!='CTDL'][@subscribed='1']"));
			// Opening the form stored the chosen country in the options.
			Assert.Equal("Norway", Options.my_country);
		}

		[Fact]
		public void AFailedChangeKeepsTheFormOpenWithTheOrderPending()
		{
			string activation = Register("City News");
			Settings("City News=" + activation);
			AlvaLin main = StartMain();
			ArrayList seen = new ArrayList();
			using (new Driver()
				.When<SubscriptionForm>(f =>
				{
					Raise(Field<ListView>(f, "list"), "OnItemActivate", null);
					// The unregister request is sent after the list has loaded but before OK, so
					// only the change request itself meets the dropped registration.
					Post("unregister", activation, "");	// the service has dropped the phone
					Menu(f, "menuOK");
				})
				.When<SubscribeTitleForm>(f =>
				{
					f.cbLatest.Checked = true;
					Menu(f, "menuOK");
				})
				.Answer("OK", seen)
				.When<SubscriptionForm>(f =>
				{
					// This step comes after the error box's Answer, so it reads the same form as
					// the failed change left it, and the assertion expects need_update false and
					// the first title still ordered.
					seen.Add(f.need_update);
					seen.Add(((TitleEntry)Field<ArrayList>(f, "titles")[0]).ordered);
					Menu(f, "menuCancel");
				}))
				Menu(main, "menuOrderSubscribe");

			// The box text comes first because Answer adds it to the same list before this last
			// step runs.
			Assert.Equal(new object[] { "Error: The service returned error code 1.", false, true }, seen.ToArray());
			Assert.Equal("INIT", Field<object>(main, "status").ToString());
		}
	}
}
