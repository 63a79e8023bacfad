/*
 * Runs the main window's update against the delivery service and checks the downloaded issue
 * files, the listed rows, the acknowledged messages and the emptied queue. Setup either orders
 * titles through the service, so that delivery messages wait for the device, or writes message
 * files straight into the program's queue folder. Some of those files point at a local server
 * whose GET answers fail. Update clicks the menu item and waits until it is enabled again. The
 * bytes the tests compare against are fetched from the service the same way the program fetches
 * them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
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
			// A fresh device is registered, the latest issue of each cid is requested, and only
			// then are the settings written with the new activation number.
			string activation = Register("City News");
			foreach (string cid in cids)
				Post("change-subscription", activation, "<newspaper cid='" + cid + "' send-latest-issue='1'/>");
			Settings("City News=" + activation);
			return activation;
		}

		// a message of City News in the program's queue, with its addresses in order
		static void Queue(int id, string title, string issue, params string[] urls)
		{
			string xml = "<message><id>" + id + "</id><service-name>City News</service-name><parameters>" +
				"<parameter name='issue-id' value='" + issue + "'/><parameter name='title' value='" + title + "'/></parameters><urls>";
			foreach (string u in urls)
				xml += "<url>" + u + "</url>";
			// The folder is created here because the ProgramTest constructor deletes it before
			// each test.
			Directory.CreateDirectory(Path.Combine(program_folder, "queue"));
			// One file per message, named by its id, such as 1.xml.
			File.WriteAllText(Path.Combine(program_folder, "queue", id + ".xml"), xml + "</urls></message>");
		}

		// a server that gives HEAD the length of the issue, and GET a server error ("/error") or
		// a chunk of half the issue before the connection drops ("/cut")
		static TcpListener Failing(byte[] issue)
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			new System.Threading.Thread(() =>
			{
				try
				{
					// The loop runs until the test stops the listener, which makes AcceptTcpClient
					// throw the SocketException caught below, and the thread is a background
					// thread so it cannot keep the process alive.
					while (true)
						using (TcpClient c = l.AcceptTcpClient())
						{
							StreamReader request = new StreamReader(c.GetStream());
							string line = request.ReadLine();
							// The request's headers are read and dropped up to the blank line that
							// ends them.
							while (request.ReadLine() != "") { }
							// HEAD and any request that is not a GET get 200 with the full issue's
							// length and no body.
							string status = "200 OK", rest = "Content-Length: " + issue.Length + "\r\n";
							if (line.StartsWith("GET /cut"))
								rest = "Transfer-Encoding: chunked\r\n\r\n" + (issue.Length / 2).ToString("X");
							else if (line.StartsWith("GET"))
							{
								status = "500 Internal Server Error";
								rest = "Content-Length: 0\r\n";
							}
							byte[] b = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nConnection: close\r\n" + rest + "\r\n");
							c.GetStream().Write(b, 0, b.Length);
							if (line.StartsWith("GET /cut"))
								c.GetStream().Write(issue, 0, issue.Length / 2);
						}
				}
				catch (SocketException) { }
			}) { IsBackground = true }.Start();
			return l;
		}

		void Update(AlvaLin main)
		{
			Menu(main, "menuUpdate");
			// The item is disabled while an update runs, so the tests take its return to enabled
			// as the end of the run.
			WaitFor(() => Field<MenuItem>(main, "menuUpdate").Enabled);
		}

		[Fact]
		public void UpdateDownloadsTheOrderedIssueAndListsIt()
		{
			string activation = Order("CTDL");
			AlvaLin main = StartMain();
			Update(main);

			string file = Path.Combine(downloads, "CityNews", "City Daily 12-Dec-26.npf");
			// The downloaded file must match, byte for byte, what the service serves for that
			// issue id.
			Assert.Equal(Issue("CTDL2026121200000000011001"), File.ReadAllBytes(file));
			Assert.Equal("City Daily", ((ItemControl)Field<Panel>(main, "pMainScroll").Controls[0]).line1);
			Assert.Null(Post("get-messages", activation, "").SelectSingleNode("//message"));	// acknowledged
			// No message file is left in the program's queue after the run.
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
			// The Daily part file holds only the issue's first 1000 bytes, so the update has to
			// carry on after them, while the Evening part file already holds the whole issue.
			File.WriteAllBytes(Path.Combine(folder, "City Daily 12-Dec-26.npf.part"), new MemoryStream(daily, 0, 1000).ToArray());
			File.WriteAllBytes(Path.Combine(folder, "City Evening 11-Dec-26.npf.part"), evening);
			AlvaLin main = StartMain();
			Update(main);

			Assert.Equal(daily, File.ReadAllBytes(Path.Combine(folder, "City Daily 12-Dec-26.npf")));
			Assert.Equal(evening, File.ReadAllBytes(Path.Combine(folder, "City Evening 11-Dec-26.npf")));
			// No .part file is left; both issues end up as complete .npf files.
			Assert.Empty(Directory.GetFiles(folder, "*.part"));
			Assert.Equal(2, Field<Panel>(main, "pMainScroll").Controls.Count);
		}

		[Fact]
		public void AFailedAddressIsClosedForTheNextAndTheNextIssueStartsAtItsFirst()
		{
			Settings("City News=" + Register("City News"));
			byte[] daily = Issue("CTDL2026121200000000011001");
			byte[] evening = Issue("CTEV2026121100000000021001");
			TcpListener failing = Failing(daily);
			string at = "http://127.0.0.1:" + ((IPEndPoint)failing.LocalEndpoint).Port + "/";
			// Message 1 lists an address that answers GET with 500, one that drops after half the
			// issue, and then the service's own address. Message 2 lists only the service's
			// address, and both files must still come out whole.
			Queue(1, "City Daily", "CTDL2026121200000000011001", at + "error", at + "cut", url + "issues/CTDL2026121200000000011001.npf");
			Queue(2, "City Evening", "CTEV2026121100000000021001", url + "issues/CTEV2026121100000000021001.npf");
			AlvaLin main = StartMain();
			Update(main);
			// The listener is stopped only after the run, which also ends its accepting thread.
			failing.Stop();

			string folder = Path.Combine(downloads, "CityNews");
			Assert.Equal(daily, File.ReadAllBytes(Path.Combine(folder, "City Daily 12-Dec-26.npf")));
			Assert.Equal(evening, File.ReadAllBytes(Path.Combine(folder, "City Evening 11-Dec-26.npf")));
		}

		[Fact]
		public void UpdateOnStartWithCellularDisallowedAsksTheAdaptersAndDownloads()
		{
			Order("CTDL");
			// Update on start is turned on and automatic GPRS turned off by plain text replacement
			// in the file that Order wrote.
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
							// BeginInvoke queues the close to run on the UI thread after this
							// handler returns.
							f.BeginInvoke((MethodInvoker)f.Close);
						}
				};
				watch.Start();
				AlvaLin main = StartMain();
				// With update on start, the run begins inside StartMain, and waiting for INIT
				// waits for that run to finish.
				WaitFor(() => Field<object>(main, "status").ToString() == "INIT");
			}
			Assert.Empty(boxes);
			Assert.True(File.Exists(Path.Combine(downloads, "CityNews", "City Daily 12-Dec-26.npf")));
		}

		[Fact]
		public void ErrorCodeOfTheServiceEndsTheRunInTheStatusLine()
		{
			// 999 was not obtained through Register, and the expected status text shows the
			// service answering it with error code 1.
			Settings("City News=999");
			AlvaLin main = StartMain();
			Update(main);

			Label status = Field<Label>(main, "lStatus");
			Assert.Equal("The service returned error code 1.", status.Text);
			// The error is shown in red, and its status panel is made visible.
			Assert.Equal(Color.Red, status.ForeColor);
			Assert.True(Field<Panel>(main, "pStatus").Visible);
		}
	}
}
