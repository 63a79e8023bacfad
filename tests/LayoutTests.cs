/*
 * Opens every dialog at 240x320 and collects each visible direct child control whose bounds reach
 * outside the form's client area. The failure message names these as form.control.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace NorlaVan.Tests
{
	public class LayoutTests : ProgramTest
	{
		[Fact]
		public void DialogsPlaceTheirControlsInsideTheirClientArea()
		{
			// SubscriptionForm needs a registered service in Options.services[0], and PageViewer
			// needs an opened issue.
			Settings("City News=" + Register("City News"));
			MobileNewspaperFile issue = new MobileNewspaperFile();
			issue.Open(WriteIssue());
			StartMain();
			Form[] forms = { new AuthorizationForm(0), new OptionsDownloadForm(), new OptionsServicesForm(), new PageViewer(issue),
				new SelectServiceForm(), new SubscribeTitleForm(), new SubscriptionForm((Service)Options.services[0]), new TextViewer() };
			ArrayList outside = new ArrayList();
			foreach (Form f in forms)
			{
				f.Show();
				f.Size = new Size(240, 320);
				Pump();
				foreach (Control c in f.Controls)
					if (c.Visible && !f.ClientRectangle.Contains(c.Bounds))
						outside.Add(f.Name + "." + c.Name);
				f.Close();
			}
			Assert.True(outside.Count == 0, string.Join(", ", (string[])outside.ToArray(typeof(string))));
		}
	}
}
