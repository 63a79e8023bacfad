// Stand-in for the newspaper delivery service, which can't be had here. A small HTTP server on a
// loopback port that answers what AlvaLin Mobile sends, from its own data (delivery.xml):
// - POSTed <nd> requests: universal-register, unregister, get-titles, change-subscription,
//   get-messages and delete-messages, with the registrations kept in memory;
// - the issue files at /issues/<issue-id>.npf: HEAD, GET with Range, Basic authorization of a
//   known user. Each issue is built from the data as an .npf: a zip of layout.xml and page images.
// Start: mono DeliveryService.exe [port [data file]]; the port is 8080 unless given.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace NorlaVan.Stubs
{
	public class DeliveryService
	{
		class Registration
		{
			public string service;
			public ArrayList subscribed = new ArrayList();	// CIDs
			public SortedList queue = new SortedList();		// message id -> title element
		}

		// activation number -> Registration
		Hashtable registrations = new Hashtable();
		XmlDocument data = new XmlDocument();
		Hashtable issues = new Hashtable();	// issue id -> bytes of the .npf
		HttpListener listener = new HttpListener();
		string address;
		int next_activation = 1000;
		int next_message = 1;

		public DeliveryService(string data_file)
		{
			data.Load(data_file);
		}

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "delivery.xml");
			new DeliveryService(file).Start(port);
			Console.WriteLine("Delivery stand-in listening on http://127.0.0.1:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start(int port)
		{
			address = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(address);
			listener.Start();
			new Thread(new ThreadStart(Serve)) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); } catch (Exception) { return; }
				try
				{
					lock (this)
					{
						if (ctx.Request.HttpMethod == "POST")
							Reply(ctx.Response, Answer(ctx.Request.InputStream));
						else
							SendIssue(ctx);
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					ctx.Response.StatusCode = 500;
				}
				ctx.Response.Close();
			}
		}

		static void Reply(HttpListenerResponse res, XmlDocument doc)
		{
			byte[] body = Encoding.UTF8.GetBytes(doc.OuterXml);
			res.ContentType = "text/xml; charset=utf-8";
			res.ContentLength64 = body.Length;
			res.OutputStream.Write(body, 0, body.Length);
		}

		/// <summary>
		/// The reply to one <nd> request: an error-code 1 for an unknown activation number, else
		/// the request's answer in a <response> element.
		/// </summary>
		XmlDocument Answer(Stream input)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(input);
			XmlElement request = (XmlElement)doc.DocumentElement.SelectSingleNode("request");
			string type = request.GetAttribute("type");

			XmlDocument reply = new XmlDocument();
			reply.LoadXml("<nd version='1.0'><response/></nd>");
			XmlElement response = (XmlElement)reply.DocumentElement.FirstChild;

			if (type == "universal-register")
			{
				Register(request, response);
				return reply;
			}

			string activation = Text(request, "authentication/activation-number");
			Registration reg = (Registration)registrations[activation];
			if (reg == null)
			{
				Add(reply.DocumentElement, "error-code", "1");
				return reply;
			}

			switch (type)
			{
				case "unregister":
					registrations.Remove(activation);
					break;

				case "get-titles":
					foreach (XmlElement t in Service(reg.service).SelectNodes("title"))
					{
						XmlElement n = Add(response, "newspaper", null);
						n.SetAttribute("cid", t.GetAttribute("cid"));
						n.SetAttribute("title", t.GetAttribute("title"));
						n.SetAttribute("country", t.GetAttribute("country"));
						n.SetAttribute("subscribed", reg.subscribed.Contains(t.GetAttribute("cid")) ? "1" : "0");
					}
					break;

				case "change-subscription":
					foreach (XmlElement n in request.SelectNodes("newspaper"))
					{
						string cid = n.GetAttribute("cid");
						XmlElement t = Find(Service(reg.service), "title", "cid", cid);
						if (t == null) continue;
						if (n.GetAttribute("action") == "subscribe" && !reg.subscribed.Contains(cid))
							reg.subscribed.Add(cid);
						if (n.GetAttribute("action") == "unsubscribe")
							reg.subscribed.Remove(cid);
						if (n.GetAttribute("send-latest-issue") == "1")
							reg.queue.Add(next_message++, t);
					}
					break;

				case "get-messages":
					foreach (DictionaryEntry q in reg.queue)
					{
						XmlElement t = (XmlElement)q.Value;
						XmlElement m = Add(response, "message", null);
						m.SetAttribute("type", "newspaper");
						m.SetAttribute("id", q.Key.ToString());
						Add(m, "issue-id", IssueId(t));
						Add(m, "title", t.GetAttribute("title"));
						Add(m, "country", t.GetAttribute("country"));
						Add(m, "language", t.GetAttribute("language"));
						Add(m, "get-license-url", address + "issues/" + IssueId(t) + ".npf");
					}
					break;

				case "delete-messages":
					foreach (XmlElement m in request.SelectNodes("message"))
						reg.queue.Remove(int.Parse(m.GetAttribute("id")));
					break;

				default:
					Add(reply.DocumentElement, "error-code", "2");
					break;
			}
			return reply;
		}

		/// <summary>
		/// A wrong user or password gets no service names. Without a service name the account's
		/// services are named; with one of them the device is registered to it.
		/// </summary>
		void Register(XmlElement request, XmlElement response)
		{
			XmlElement account = Find(data.DocumentElement, "account", "user", Text(request, "authentication/user-name"));
			if (account == null || account.GetAttribute("password") != Text(request, "authentication/user-password"))
				return;

			string name = Text(request, "service-name");
			foreach (XmlElement s in account.SelectNodes("service"))
			{
				if (name.Length == 0)
					Add(response, "service-name", s.GetAttribute("name"));
				else if (name == s.GetAttribute("name"))
				{
					Registration reg = new Registration();
					reg.service = name;
					string activation = (next_activation++).ToString();
					registrations[activation] = reg;
					Add(response, "activation-number", activation);
					Add(response, "service-name", name);
					Add(response, "service-url", Service(name).GetAttribute("url"));
				}
			}
		}

		/// <summary>
		/// An issue file: Basic authorization must name a known user; a Range "bytes=N-" gets the
		/// rest of the file from N.
		/// </summary>
		void SendIssue(HttpListenerContext ctx)
		{
			HttpListenerResponse res = ctx.Response;
			string path = ctx.Request.Url.AbsolutePath;
			XmlElement title = null;
			foreach (XmlElement t in data.DocumentElement.SelectNodes("service/title"))
				if (path == "/issues/" + IssueId(t) + ".npf")
					title = t;
			if (title == null)
			{
				res.StatusCode = 404;
				return;
			}

			string auth = ctx.Request.Headers["Authorization"];
			string user = "";
			if (auth != null && auth.StartsWith("Basic "))
				user = Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring(6))).Split(':')[0];
			if (Find(data.DocumentElement, "account", "user", user) == null)
			{
				res.StatusCode = 401;
				return;
			}

			byte[] file = Issue(title);
			int from = 0;
			string range = ctx.Request.Headers["Range"];
			if (range != null && range.StartsWith("bytes="))
			{
				from = int.Parse(range.Substring(6).Split('-')[0]);
				res.StatusCode = 206;
				res.AddHeader("Content-Range", "bytes " + from + "-" + (file.Length - 1) + "/" + file.Length);
			}
			res.ContentType = "application/octet-stream";
			res.ContentLength64 = file.Length - from;
			if (ctx.Request.HttpMethod != "HEAD")
				res.OutputStream.Write(file, from, file.Length - from);
		}

		/// <summary>
		/// CID, yyyyMMdd, "000000", the version in four digits and "1001", as the client reads it.
		/// </summary>
		static string IssueId(XmlElement title)
		{
			DateTime date = DateTime.ParseExact(title.GetAttribute("date"), "dd/MM/yyyy", null);
			return string.Format("{0}{1:yyyyMMdd}000000{2:0000}1001", title.GetAttribute("cid"), date, int.Parse(title.GetAttribute("version")));
		}

		/// <summary>
		/// The title's latest issue as an .npf, built once: a page for each article, with a
		/// background image, a foreground of black text on white (the transparent colour) and the
		/// article's text and image regions in layout.xml.
		/// </summary>
		byte[] Issue(XmlElement title)
		{
			string id = IssueId(title);
			if (issues[id] != null)
				return (byte[])issues[id];

			XmlDocument layout = new XmlDocument();
			layout.LoadXml("<newspaper><pages/><articles/></newspaper>");
			XmlElement root = layout.DocumentElement;
			foreach (string a in new string[] { "title", "version", "date", "language" })
				root.SetAttribute(a, title.GetAttribute(a));
			root.SetAttribute("CID", title.GetAttribute("cid"));

			MemoryStream ms = new MemoryStream();
			ZipOutputStream zip = new ZipOutputStream(ms);
			int number = 0;
			foreach (XmlElement article in title.SelectNodes("article"))
			{
				number++;
				XmlElement page = Add((XmlElement)root.FirstChild, "page", null);
				page.SetAttribute("number", number.ToString());
				page.SetAttribute("name", number.ToString());
				page.SetAttribute("section", article.GetAttribute("section"));
				page.SetAttribute("rect", "0 0 480 720");
				page.SetAttribute("background", "page" + number + ".png");
				page.SetAttribute("foreground", "page" + number + "f.png");

				XmlElement a = Add((XmlElement)root.LastChild, "article", null);
				a.SetAttribute("title", article.GetAttribute("title"));
				a.SetAttribute("subtitle", "");
				a.SetAttribute("subsection", article.GetAttribute("section"));
				a.SetAttribute("byline", article.GetAttribute("byline"));
				a.SetAttribute("dateline", title.GetAttribute("date"));
				a.SetAttribute("copyright", "(c) " + title.GetAttribute("title"));
				XmlElement regions = Add(a, "regions", null);
				string[] roles = { "Text", "Image" };
				string[] rects = { "20 80 440 280", "60 380 360 300" };
				for (int i = 0; i < 2; i++)
				{
					XmlElement r = Add(regions, "region", null);
					r.SetAttribute("guid", id + "-" + number + "-" + i);
					r.SetAttribute("role", roles[i]);
					r.SetAttribute("page", number.ToString());
					r.SetAttribute("rect", rects[i]);
				}
				Add(a, "text", article.InnerText);

				AddEntry(zip, "page" + number + ".png", Picture(Color.Beige, null, null));
				AddEntry(zip, "page" + number + "f.png", Picture(Color.White, title.GetAttribute("title") + "  " + title.GetAttribute("date"), article));
			}
			AddEntry(zip, "layout.xml", Encoding.UTF8.GetBytes(layout.OuterXml));
			zip.Finish();
			issues[id] = ms.ToArray();
			return (byte[])issues[id];
		}

		/// <summary>
		/// A 480x720 page: on the background the article's regions as boxes, on the foreground the
		/// masthead, the headline and the text.
		/// </summary>
		static byte[] Picture(Color back, string masthead, XmlElement article)
		{
			Bitmap b = new Bitmap(480, 720);
			Graphics g = Graphics.FromImage(b);
			g.Clear(back);
			if (article == null)
			{
				g.FillRectangle(Brushes.LightSteelBlue, 60, 380, 360, 300);
				g.DrawRectangle(Pens.Gray, 20, 80, 440, 280);
			}
			else
			{
				g.DrawString(masthead, new Font(FontFamily.GenericSerif, 20, FontStyle.Bold), Brushes.Black, 20, 20);
				g.DrawString(article.GetAttribute("title"), new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold), Brushes.Black, new RectangleF(24, 84, 432, 60));
				g.DrawString(article.InnerText, new Font(FontFamily.GenericSansSerif, 11), Brushes.Black, new RectangleF(24, 150, 432, 200));
			}
			g.Dispose();
			MemoryStream ms = new MemoryStream();
			b.Save(ms, ImageFormat.Png);
			return ms.ToArray();
		}

		static void AddEntry(ZipOutputStream zip, string name, byte[] bytes)
		{
			zip.PutNextEntry(new ZipEntry(name));
			zip.Write(bytes, 0, bytes.Length);
			zip.CloseEntry();
		}

		XmlElement Service(string name)
		{
			return Find(data.DocumentElement, "service", "name", name);
		}

		// the first child element of that name whose attribute has the value, else null
		static XmlElement Find(XmlElement parent, string name, string attribute, string value)
		{
			foreach (XmlElement e in parent.SelectNodes(name))
				if (e.GetAttribute(attribute) == value)
					return e;
			return null;
		}

		static string Text(XmlNode node, string path)
		{
			XmlNode n = node.SelectSingleNode(path);
			return n == null ? "" : n.InnerText;
		}

		static XmlElement Add(XmlElement parent, string name, string text)
		{
			XmlElement e = parent.OwnerDocument.CreateElement(name);
			if (text != null)
				e.InnerText = text;
			parent.AppendChild(e);
			return e;
		}
	}
}
