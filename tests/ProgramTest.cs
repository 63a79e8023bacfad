using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using NorlaVan.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorlaVan.Tests
{
	/// <summary>
	/// The program as Main starts it, against the delivery stand-in on a free loopback port; the
	/// settings file, the queue and the download folder are made anew for each test.
	/// </summary>
	public class ProgramTest : IDisposable
	{
		protected static string program_folder = Path.GetDirectoryName(typeof(Options).Assembly.Location);
		protected static string settings_file = Path.Combine(program_folder, "AlvaLin.properties");
		DeliveryService stand_in;
		AlvaLin main;
		protected string url;
		protected string downloads = Path.Combine(Path.GetTempPath(), "alvalin-" + Guid.NewGuid().ToString("N"));

		public ProgramTest()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			stand_in = new DeliveryService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "delivery.xml"));
			stand_in.Start(port);
			url = "http://127.0.0.1:" + port + "/";

			string queue = Path.Combine(program_folder, "queue");
			if (Directory.Exists(queue))
				Directory.Delete(queue, true);
		}

		public void Dispose()
		{
			// a run of the program's update ends first: its callbacks wait for the main window
			if (main != null)
				WaitFor(() => Field<object>(main, "status").ToString() == "INIT");
			stand_in.Stop();
			for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
				Application.OpenForms[i].Dispose();
			if (Directory.Exists(downloads))
				Directory.Delete(downloads, true);
		}

		/// <summary>
		/// Writes the settings file: the stand-in's address, the download folder, the given
		/// "name=activation number" services of the stand-in's user "family".
		/// </summary>
		protected void Settings(params string[] services)
		{
			string s = "";
			foreach (string service in services)
			{
				string[] p = service.Split('=');
				s += "<service name='" + p[0] + "' url='http://web.example/" + p[0].Replace(" ", "") +
					"' user='family' activation-number='" + p[1] + "' client-name='Test Phone'/>";
			}
			File.WriteAllText(settings_file, "<properies><service-url>" + url + "DeliveryQueue.ashx</service-url>" +
				"<download-folder>" + downloads + "</download-folder><my-country/><max-issues-to-store>32</max-issues-to-store>" +
				"<max-issues-at-once>5</max-issues-at-once><update-on-start>0</update-on-start><auto-update>0</auto-update>" +
				"<auto-update-minutes>120</auto-update-minutes><allow-automatic-gprs>1</allow-automatic-gprs>" +
				"<services>" + s + "</services></properies>");
			Options.services.Clear();
		}

		/// <summary>
		/// The main window as Main creates it, shown.
		/// </summary>
		protected AlvaLin StartMain()
		{
			main = Program.Start();
			main.Show();
			Pump();
			return main;
		}

		/// <summary>
		/// A request of the program's form to the stand-in, for a test's own setup and checks.
		/// </summary>
		protected XmlDocument Post(string type, string activation, string inner)
		{
			WebClient client = new WebClient();
			XmlDocument reply = new XmlDocument();
			reply.LoadXml(client.UploadString(url + "DeliveryQueue.ashx", "<nd version='1.0'><request type='" + type +
				"' id='0'><authentication><user-name>family</user-name><user-password>papers</user-password>" +
				"<activation-number>" + activation + "</activation-number></authentication>" + inner + "</request></nd>"));
			return reply;
		}

		/// <summary>
		/// Registers a device with the stand-in's service, as user "family"; returns its activation number.
		/// </summary>
		protected string Register(string service)
		{
			return Post("universal-register", "", "<service-name>" + service + "</service-name>")
				.SelectSingleNode("//activation-number").InnerText;
		}

		/// <summary>
		/// Stores an issue of "City News": two pages, red and blue images at half the size of the
		/// page rect (page 2's as a foreground with an empty background), and on page 1 an article
		/// with a text and an Image region.
		/// </summary>
		protected string WriteIssue()
		{
			string folder = Path.Combine(downloads, "CityNews");
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "Test Times 05-Mar-26.npf");
			ZipOutputStream zip = new ZipOutputStream(File.Create(file));
			Entry(zip, "layout.xml", Encoding.UTF8.GetBytes("<newspaper title='Test Times' CID='TEST' version='3' date='05/03/2026' language='en'><pages>" +
				"<page number='1' name='1' section='Front' rect='0 0 200 300' background='p1.png'/>" +
				"<page number='2' name='2' section='News' rect='0 0 200 300' background='' foreground='p2.png'/></pages><articles>" +
				"<article title='Test article' subtitle='' subsection='' byline='By Tester' dateline='' copyright=''>" +
				"<regions><region guid='G1' role='Image' page='1' rect='20 40 100 80'/></regions><text>Article body text</text></article>" +
				"</articles></newspaper>"));
			foreach (Color c in new Color[] { Color.Red, Color.Blue })
			{
				Bitmap b = new Bitmap(100, 150);
				Graphics.FromImage(b).Clear(c);
				MemoryStream png = new MemoryStream();
				b.Save(png, ImageFormat.Png);
				Entry(zip, c == Color.Red ? "p1.png" : "p2.png", png.ToArray());
			}
			zip.Close();
			return file;
		}

		static void Entry(ZipOutputStream zip, string name, byte[] bytes)
		{
			zip.PutNextEntry(new ZipEntry(name));
			zip.Write(bytes, 0, bytes.Length);
		}

		protected static void Pump()
		{
			for (int i = 0; i < 20; i++)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		protected static void WaitFor(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			while (!condition())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		protected static T Field<T>(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null)
					return (T)f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		/// <summary>
		/// A key pressed on the control, as the phone's keys reach it.
		/// </summary>
		protected static void Key(Control c, Keys key)
		{
			Raise(c, "OnKeyDown", new KeyEventArgs(key));
		}

		/// <summary>
		/// A key pressed on the phone: it goes to the window that has the focus (Mono's window system
		/// knows it), through that control's key processing as the message loop runs it.
		/// </summary>
		protected static void Press(Keys key)
		{
			MethodInfo get_focus = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI")
				.GetMethod("GetFocus", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			Control c = Control.FromHandle((IntPtr)get_focus.Invoke(null, null));
			System.Windows.Forms.Message m = System.Windows.Forms.Message.Create(c.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)key, IntPtr.Zero);
			if (!c.PreProcessMessage(ref m))
				c.WindowTarget.OnMessage(ref m);
			Pump();
		}

		protected static void Raise(Control c, string method, EventArgs e)
		{
			c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
			Pump();
		}

		protected static void Menu(Form f, string name)
		{
			Field<MenuItem>(f, name).PerformClick();
			Pump();
		}
	}

	/// <summary>
	/// Answers the modal forms that the program opens, in order: each step waits until a form of
	/// its type is open, then acts on it from the form's message loop.
	/// </summary>
	public class Driver : IDisposable
	{
		ArrayList steps = new ArrayList();
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		Exception error;
		DateTime deadline = DateTime.Now.AddSeconds(30);

		public Driver()
		{
			timer.Interval = 100;
			timer.Tick += Tick;
			timer.Start();
		}

		/// <summary>
		/// A step for a form of the type named, such as "MessageBoxForm" for a message box.
		/// </summary>
		public Driver When(string type, Action<Form> action)
		{
			steps.Add(new object[] { type, action });
			return this;
		}

		public Driver When<T>(Action<T> action) where T : Form
		{
			return When(typeof(T).Name, f => action((T)f));
		}

		/// <summary>
		/// A message box's text, kept in the list, answered with the button of that text.
		/// </summary>
		public Driver Answer(string button, IList texts)
		{
			return When("MessageBoxForm", f =>
			{
				texts.Add(Field(f, "msgbox_text"));
				foreach (Button b in (Button[])Field(f, "buttons"))
					if (b != null && b.Text == button)
						b.PerformClick();
			});
		}

		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		void Tick(object sender, EventArgs e)
		{
			if (steps.Count == 0)
				return;
			object[] step = (object[])steps[0];
			if (DateTime.Now > deadline)
			{
				// the form never came: the open ones are closed so that the test ends and fails
				error = new TimeoutException("no " + step[0] + " was opened");
				Application.OpenForms[Application.OpenForms.Count - 1].Close();
				return;
			}
			for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
			{
				Form f = Application.OpenForms[i];
				if (f.GetType().Name == (string)step[0] && f.Visible)
				{
					steps.RemoveAt(0);
					f.BeginInvoke((MethodInvoker)delegate
					{
						try { ((Action<Form>)step[1])(f); }
						catch (Exception ex) { error = ex; f.Close(); }
					});
					return;
				}
			}
		}

		public void Dispose()
		{
			timer.Dispose();
			if (error != null)
				throw new Exception("a step failed", error);
			Assert.Empty(steps);
		}
	}
}
