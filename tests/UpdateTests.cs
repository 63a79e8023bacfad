using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace NorlaVan.Tests
{
	public class UpdateTests : ProgramTest
	{
		// the stand-in's bytes of an issue, as the program asks for them
		byte[] Issue(string id)
		{
			WebClient client = new WebClient();
			client.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("family:x"));
			return client.DownloadData(url + "issues/" + id + ".npf");
		}

		string Order(params string[] cids)
		{
			string activation = Register("City News");
			foreach (string cid in cids)
				Post("change-subscription", activation, "<newspaper cid='" + cid + "' send-latest-issue='1'/>");
			Settings("City News=" + activation);
			return activation;
		}

		void Update(AlvaLin main)
		{
			Menu(main, "menuUpdate");
			WaitFor(() => Field<MenuItem>(main, "menuUpdate").Enabled);
		}

		[Fact]
		public void UpdateDownloadsTheOrderedIssueAndListsIt()
		{
			string activation = Order("CTDL");
			AlvaLin main = StartMain();
			Update(main);

			string file = Path.Combine(downloads, "CityNews", "City Daily 12-Dec-26.npf");
			Assert.Equal(Issue("CTDL2026121200000000011001"), File.ReadAllBytes(file));
			Assert.Equal("City Daily", ((ItemControl)Field<Panel>(main, "pMainScroll").Controls[0]).line1);
			Assert.Null(Post("get-messages", activation, "").SelectSingleNode("//message"));	// acknowledged
			Assert.Empty(Directory.GetFiles(Options.queue_folder));
		}

		[Fact]
		public void PartFilesAreResumedOrTakenWhole()
		{
			Order("CTDL", "CTEV");
			byte[] daily = Issue("CTDL2026121200000000011001");
			byte[] evening = Issue("CTEV2026121100000000021001");
			string folder = Path.Combine(downloads, "CityNews");
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(Path.Combine(folder, "City Daily 12-Dec-26.npf.part"), new MemoryStream(daily, 0, 1000).ToArray());
			File.WriteAllBytes(Path.Combine(folder, "City Evening 11-Dec-26.npf.part"), evening);
			AlvaLin main = StartMain();
			Update(main);

			Assert.Equal(daily, File.ReadAllBytes(Path.Combine(folder, "City Daily 12-Dec-26.npf")));
			Assert.Equal(evening, File.ReadAllBytes(Path.Combine(folder, "City Evening 11-Dec-26.npf")));
			Assert.Empty(Directory.GetFiles(folder, "*.part"));
			Assert.Equal(2, Field<Panel>(main, "pMainScroll").Controls.Count);
		}

		[Fact]
		public void UpdateOnStartWithCellularDisallowedAsksTheAdaptersAndDownloads()
		{
			Order("CTDL");
			File.WriteAllText(settings_file, File.ReadAllText(settings_file)
				.Replace("<update-on-start>0", "<update-on-start>1").Replace("<allow-automatic-gprs>1", "<allow-automatic-gprs>0"));
			ArrayList boxes = new ArrayList();
			using (Timer watch = new Timer())
			{
				// a message box is noted and closed, so that the start goes on
				watch.Interval = 100;
				watch.Tick += delegate
				{
					foreach (Form f in Application.OpenForms)
						if (f.GetType().Name == "MessageBoxForm" && f.Visible)
						{
							boxes.Add(Field<string>(f, "msgbox_text"));
							f.BeginInvoke((MethodInvoker)f.Close);
						}
				};
				watch.Start();
				AlvaLin main = StartMain();
				WaitFor(() => Field<object>(main, "status").ToString() == "INIT");
			}
			Assert.Empty(boxes);
			Assert.True(File.Exists(Path.Combine(downloads, "CityNews", "City Daily 12-Dec-26.npf")));
		}

		[Fact]
		public void ErrorCodeOfTheServiceEndsTheRunInTheStatusLine()
		{
			Settings("City News=999");
			AlvaLin main = StartMain();
			Update(main);

			Label status = Field<Label>(main, "lStatus");
			Assert.Equal("The service returned error code 1.", status.Text);
			Assert.Equal(Color.Red, status.ForeColor);
			Assert.True(Field<Panel>(main, "pStatus").Visible);
		}
	}
}
