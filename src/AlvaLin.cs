/*
 * Lists downloaded issue files and queued messages for the selected service, and runs a chain of
 * asynchronous HTTP requests that fetches them. An update starts in SendRequestForTheList, which
 * posts an XML get-messages request to each configured service in turn. ProcessListResponse queues
 * new messages as XML files and sends a delete-messages request for them. After the last service,
 * StartDownloading fetches the message at the head of the queue with a HEAD and then a ranged GET
 * into a ".part" file. A single Callback method handles every async completion by branching on the
 * `status` field, and the in-flight request, response, stream, file and service sit in shared
 * fields; status text and list refreshes reach the UI thread through Invoke with the delegates
 * built in the constructor.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Threading;
using System.Text.RegularExpressions;
using System.Net;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace NorlaVan
{
	public class AlvaLin : System.Windows.Forms.Form
	{
		// to be able to see the app from anywhere on the phone
		public static AlvaLin reader = null;
		/// <summary>
		/// Called twice by isConnectionAllowedForAutoUpdate: first with a null buffer to learn the
		/// size it needs, then with a buffer of that size.
		/// </summary>
		[DllImport("Iphlpapi.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public static extern int  GetAdaptersInfo(byte[] PAdapterInfoBuffer , ref int size);
	
		/* BEGIN for allow screen turn off */
		private static IntPtr power_requirements_handle = IntPtr.Zero;
		
		public enum PowerState
		{
			PwrDeviceUnspecified = -1,    // Powerstate is unspecified.
				FULL = 0,              // Full power, full functionality
				LOW  = 1,              // Low power, full functionality
				STANDBY       = 2,    // Low power, partial functionality
				SLEEP         = 3,    // Low power,  suspended functionality
				OFF           = 4,    // Off
				/// <summary>
				/// Takes the implicit value 5, one past OFF.
				/// </summary>
				PwrDeviceMaximum   // Maximum value used for bounds checking.
				};
		[DllImport("coredll.Dll")]
		private static extern IntPtr SetPowerRequirement(
			string pvDevice,
			PowerState DeviceState,
			int DeviceFlags,
			IntPtr pvSystemState,
			int StateFlags);
		
		[DllImport("coredll.Dll")]
		private static extern int ReleasePowerRequirement(IntPtr hPowerReq);

		/// <summary>
		/// Called by PreventSleeping and timerKeepPower_Tick with a fixed flag value; both callers
		/// swallow any exception it raises.
		/// </summary>
		[DllImport("coredll.Dll")]
		private static extern int SetSystemPowerState(IntPtr n, int level, int p);
		/* END Allow screen turn off */
		private System.Windows.Forms.MainMenu mainMenu;
		private System.ComponentModel.IContainer components;
	
		/// <summary>
		/// InitializeComponent must run first, because the bitmaps are copied from ilListItem,
		/// which it fills, and the delegates must exist before any Invoke.
		/// </summary>
		public AlvaLin()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Index 0 marks a downloaded file row, 1 a waiting queued message and 2 the message
			// being downloaded, as list_Refresh and setActiveMessage use them.
			item_bitmaps[0] = new Bitmap(ilListItem.Images[0]);
			item_bitmaps[1] = new Bitmap(ilListItem.Images[1]);
			item_bitmaps[2] = new Bitmap(ilListItem.Images[2]);

			// These are the only ways worker-thread code reaches the controls; each is passed to
			// Invoke.
			StatusUpdateDelegate = new EventHandler(StatusUpdate);
			ListUpdateDelegate = new EventHandler(ListUpdate);
			CancelDelegate = new EventHandler(CancelProcessSafeProc);
		}

		// the idea is to send Invoke in some cases to integrate main form 
		// into main thread
		private void CancelProcessSafeProc(Object sender, EventArgs e)
		{
			// Target of CancelDelegate, so that CancelProcess runs on the UI thread.
			CancelProcess();
		}

		/// <summary>
		/// Set while the PageViewer dialog is open, so that timerUpdate_Tick doesn't start an
		/// update during viewing.
		/// </summary>
		bool do_not_do_update = false;

	
		/// <summary>
		/// Ends every run, whether it finished or failed, and must run on the UI thread because it
		/// touches controls; worker-thread code reaches it through CancelProcessSafe.
		/// </summary>
		private void CancelProcess( )
		{
			// The next Callback to fire sees this flag, aborts and closes req, stream, res and
			// current_file, and returns without starting another step.
			need_to_stop = true;
			// known bug: not-found app error messages
			if (error_text.IndexOf("(404)")>0) 
				error_text = ""; 
			// Error texts that contain these exception names are cleared as well, so the run ends
			// as "Done" with the status panel hidden.
			if (error_text.IndexOf("ObjectDisposed")>=0) 
				error_text=""; 
			if (error_text.IndexOf("NullReference")>=0) 
				error_text=""; 
			// An error resets the bar to 0 and shows in red. "Done" passes -1 so the last
			// percentage stays. Nothing is drawn yet; StatusUpdate below pushes it to the
			// controls.
			if (error_text.Length>0)
				setStatus(error_text, 0, Color.Red, false);
			else
				setStatus("Done", -1, Color.White, false);
			
			// The panel stays open only when there is an error to read.
			showStatusPanel(error_text.Length>0);
			error_text="";
			// INIT is the gate that menuUpdate_Click, timerUpdate_Tick, AlvaLin_Load and
			// menuOrderSubscribe_Click check before starting a new run.
			status = ES.INIT;

			menuFile.Enabled=true;
			menuUpdate.Enabled=true;
			PreventSleeping(false);
			status_params.message=null;
			setActiveMessage(null);
			// Called directly rather than through Invoke, since this method already runs on the UI
			// thread.
			StatusUpdate(null, null);
		}

		
		/// <summary>
		/// Places pMain below the status panel when that panel is shown, or in its place when it is
		/// hidden. With the designer sizes, pStatus.Top 24 and Height 36 give pMain.Top 60 and
		/// Height 180-24-36=120 when shown, and Top 24, Height 156 when hidden.
		/// </summary>
		void showStatusPanel(bool v)
		{
			pStatus.Visible = v;

			pMain.Visible = false;
			
			if (pStatus.Visible)
			{
				// Uses the same formula as AlvaLin_Resize; the two must stay in step.
				pMain.Height = ClientSize.Height - pStatus.Top - pStatus.Height ;
				pMain.Top = pStatus.Top + pStatus.Height;
			} else {
				pMain.Top = pStatus.Top; 
				pMain.Height = ClientSize.Height - pStatus.Top; 
			}

		
			pMain.Visible = true;
			sbMain.Visible=false;
			// The scroll bar is kept exactly as tall as the list area it scrolls.
			sbMain.Top=pMain.Top;
			sbMain.Height=pMain.Height;
			sbMain.Visible=true;
		}


		/// <summary>
		/// The short overloads all redraw at once through Invoke.
		/// </summary>
		void setStatus(string text, int pr, Color c) {
			setStatus(text, pr, c, true);
		}
		
		/// <summary>
		/// Stores the message being downloaded, and StatusUpdate then highlights its row through
		/// setActiveMessage. It is called from StartDownloading, which can run on a callback
		/// thread.
		/// </summary>
		void setCurrentMessage(Message m)
		{
			status_params.message=m;
			Invoke(StatusUpdateDelegate);
		}

		/// <summary>
		/// A null text keeps the previous text and a negative pr keeps the previous percentage, but
		/// the color is always replaced. Invoke blocks the caller until StatusUpdate has run on the
		/// UI thread.
		/// </summary>
		void setStatus(string text, int pr, Color c, bool do_update) 
		{
		
			if (text!=null) status_params.text = text; 
			if (pr>=0) status_params.percents=pr;
			
			status_params.color = c;

			if (do_update)
			{
				// This statement invokes the delegate on the main form's
				// thread; the code affecting the stateDisplayLabel control
				// will be executed on the main thread.
				Invoke(StatusUpdateDelegate);
			}
		}

		/// <summary>
		/// The color defaults to white.
		/// </summary>
		void setStatus(string text, int pr) {
			setStatus(text, pr, Color.White);
		}

		/// <summary>
		/// -1 leaves the progress bar where it is.
		/// </summary>
		void setStatus(string text) {
			setStatus(text, -1, Color.White);
		}

		/// <summary>
		/// Runs on the UI thread only. It copies status_params into the label and the bar, whose
		/// default range is 0 to 100, and refreshes the row icons.
		/// </summary>
		void StatusUpdate(Object sender, EventArgs e) {
			lStatus.Text = status_params.text;
			if (lStatus.ForeColor!=status_params.color) lStatus.ForeColor = status_params.color;
			pbStatus.Value = status_params.percents;
			setActiveMessage(status_params.message);
		}

		/// <summary>
		/// Also wired to cbService.SelectedIndexChanged, so choosing another service rebuilds the
		/// list.
		/// </summary>
		void ListUpdate(Object sender, EventArgs e) 
		{
			list_Refresh();
		}
		

		/// <summary>
		/// The service combo is filled before list_Refresh because that method reads
		/// cbService.SelectedIndex, and the queue is loaded from disk before it is displayed.
		/// </summary>
		private void AlvaLin_Load(object sender, System.EventArgs e)
		{
			RefreshServicesList();
			RefreshQueueList();
			list_Refresh();

			BuildOnLineMenu();
			// An update starts on open only when the option is set, the connection check allows it
			// and no run is active.
			if (Options.update_on_start && isConnectionAllowedForAutoUpdate() && status == ES.INIT) 
			{
				setStatus("", 0); 
				showStatusPanel(true); 
				// A list pass always starts from the first configured service.
				service_index=0;
				PreventSleeping(true);
				SendRequestForTheList();
			}
		}

		/// <summary>
		/// Handles one step of the per-service loop. ProcessListResponse and
		/// ProcessListDeleteResponse advance service_index and call back here. With 2 services,
		/// indexes 0 and 1 send requests and index 2 switches to downloading.
		/// </summary>
		void SendRequestForTheList()
		{
			// timerUpdate_Tick measures the auto-update interval from this time.
			list_ipdate = DateTime.Now;
			
			if (service_index>=Options.services.Count) {
				current_url=0;
				StartDownloading();
				return;
			}
			// The parser drops whitespace by default, so the root's children are client-info at
			// index 0 and request at index 1, as the ChildNodes[1] below expects.
			xml.LoadXml("<nd version='1.0'>\r\n" +
				"\t<client-info>\r\n" +
				"\t\t<software>AlvaLin Mobile</software>\r\n" +
				"\t\t<version>"+Options.getVersion()+"</version>\r\n" +
				"\t\t<client-type>Mobile</client-type>\r\n" +
				"\t</client-info>\r\n" +
				"\t<request type='get-messages' id='0'>\r\n" +
				"\t</request>\r\n" +
				"</nd>\r\n");
			// `s` is shared: Callback uses its name in status text, and ProcessListResponse stamps
			// each new message with it.
			s = (Service)Options.services[service_index];

			XmlNode root = xml.DocumentElement;
			XmlNode request_node = root.ChildNodes[1];

			XmlElement auth_node = xml.CreateElement("authentication");
			request_node.AppendChild(auth_node);

			XmlElement cn_node = xml.CreateElement("client-number");
			cn_node.InnerText = Options.GetClientNumber();
			auth_node.AppendChild(cn_node);

			cn_node = xml.CreateElement("activation-number");
			cn_node.InnerText = s.ActivationNumber;
			auth_node.AppendChild(cn_node);

			// The body isn't written here. The LIST_REQUEST_STREAM branch of Callback saves `xml`
			// into the request stream once it is available.
			req = (HttpWebRequest)HttpWebRequest.Create(Options.service_url);
			req.UserAgent = "AlvaLin Mobile";
			req.ContentType = "text/xml;charset=\"utf-8\"";
			req.Accept = "text/xml";
			req.Method = "POST";
			req.AllowAutoRedirect = true;
			req.AllowWriteStreamBuffering=true;
			
			// Cleared at the start of each list request, so a cancel from an earlier run doesn't
			// abort this run's callbacks.
			need_to_stop = false;
			// The state must be set before the Begin call, because Callback chooses its branch
			// from it.
			status=ES.LIST_REQUEST_STREAM; 
			setStatus("Requesting service '"+s.Name+"'. Asking for new messages..."); 
			req.BeginGetRequestStream(new 
				AsyncCallback(Callback), ASyncStatus); 
		}
		
		/// <summary>
		/// Builds the same envelope with type delete-messages and adds one message element with an
		/// id attribute per id, after the authentication element. service_index is left unchanged;
		/// ProcessListDeleteResponse advances it once the reply arrives.
		/// </summary>
		void SendRequestForDeleteFromList(ArrayList MessagesToDelete)
		{
			xml.LoadXml("<nd version='1.0'>\r\n" +
				"\t<client-info>\r\n" +
				"\t\t<software>AlvaLin Mobile</software>\r\n" +
				"\t\t<version>"+Options.getVersion()+"</version>\r\n" +
				"\t\t<client-type>Mobile</client-type>\r\n" +
				"\t</client-info>\r\n" +
				"\t<request type='delete-messages' id='0'>\r\n" +
				"\t</request>\r\n" +
				"</nd>\r\n");
			s = (Service)Options.services[service_index];

			XmlNode root = xml.DocumentElement;
			XmlNode request_node = root.ChildNodes[1];

			XmlElement auth_node = xml.CreateElement("authentication");
			request_node.AppendChild(auth_node);

			XmlElement cn_node = xml.CreateElement("client-number");
			cn_node.InnerText = Options.GetClientNumber();
			auth_node.AppendChild(cn_node);

			cn_node = xml.CreateElement("activation-number");
			cn_node.InnerText = s.ActivationNumber;
			auth_node.AppendChild(cn_node);

			// The list holds boxed ints, which ProcessListResponse adds from Message.id.
			foreach (int x in MessagesToDelete) 
			{
				XmlElement msg_node = xml.CreateElement("message");
				XmlAttribute attr = xml.CreateAttribute("id");
				attr.Value=x.ToString();
				msg_node.Attributes.Append(attr);

				request_node.AppendChild(msg_node);
			}

			req = (HttpWebRequest)HttpWebRequest.Create(Options.service_url);
			req.UserAgent = "AlvaLin Mobile";
			req.ContentType = "text/xml;charset=\"utf-8\"";
			req.Accept = "text/xml";
			req.Method = "POST";
			req.AllowAutoRedirect = true;
			req.AllowWriteStreamBuffering=true;

			status=ES.LIST_DELETE_REQUEST_STREAM; 
			setStatus("Requesting service '"+s.Name+"'. Deleting received messages..."); 
			req.BeginGetRequestStream(new 
				AsyncCallback(Callback), ASyncStatus); 			
		}

		/// <summary>
		/// Messages waiting for download. lQueue[0] is always the one StartDownloading works on.
		/// Entries loaded from disk are ordered by id, and entries from a server reply are appended
		/// at the end.
		/// </summary>
		ArrayList lQueue = new ArrayList();
		/// <summary>
		/// Start time of the last list pass.
		/// </summary>
		DateTime list_ipdate = DateTime.Now;

		/// <summary>
		/// Written by setStatus from any thread and applied to the controls by StatusUpdate on the
		/// UI thread. `message` is the message most recently set as downloading, and null after a
		/// cancel.
		/// </summary>
		struct STATUS_PARAMTERS
		{
			public string text;
			public int   percents;
			public Color color;
			public Message message;
		}
		STATUS_PARAMTERS status_params = new STATUS_PARAMTERS();
		/// <summary>
		/// Passed as the state object of every Begin call; Callback never reads it.
		/// </summary>
		string ASyncStatus = "Hmm...";
		/// <summary>
		/// `xml` holds the outgoing request and is reloaded for each one; `rxml` holds the last
		/// parsed reply.
		/// </summary>
		XmlDocument xml = new XmlDocument();
		XmlDocument rxml = new XmlDocument();
		/// <summary>
		/// error_text is what CancelProcess shows. ext_error keeps the last per-URL download
		/// failure, which StartDownloading throws once a message has no URLs left.
		/// </summary>
		string error_text="";
		string ext_error="";
		/// <summary>
		/// The list pass goes REQUEST_STREAM then GET_RESPONSE, and the delete request follows the
		/// same pair. A download goes GET_LENGTH (HEAD), then DOWNLOAD_GET_RESPONSE (GET), then
		/// DOWNLOAD_READING once per chunk.
		/// </summary>
		enum ES 
		{
			INIT,
			LIST_REQUEST_STREAM,
			LIST_GET_RESPONSE,
			LIST_DELETE_REQUEST_STREAM,
			LIST_DELETE_GET_RESPONSE,
			GET_LENGTH_GET_RESPONSE,
			DOWNLOAD_GET_RESPONSE,
			DOWNLOAD_READING
		}
		ES status;
		/// <summary>
		/// A single 4096-byte read buffer shared by every BeginRead. Its contents are valid only
		/// until the next read is started.
		/// </summary>
		byte [] bytes= new byte[size];
		private const int size = 4096;

		/// <summary>
		/// Index of the selected row in pMainScroll.Controls; -1 means no selection.
		/// </summary>
		int file_index=-1;

		Bitmap[] item_bitmaps = new Bitmap[3];

		/// <summary>
		/// Stretches the header, status and list areas to the client width and leaves sbMain's
		/// width free on the right. At width 176 with a 6-pixel bar, pMain is 170 wide and
		/// cbService is 176-24-2=150.
		/// </summary>
		private void AlvaLin_Resize(object sender, System.EventArgs e)
		{
			pControl.Width = ClientSize.Width;
			cbService.Width = ClientSize.Width - cbService.Left - 2;
			
			pStatus.Top = pControl.Height;
			pStatus.Width = ClientSize.Width;
			pbStatus.Width = ClientSize.Width - pbStatus.Left - 2;
			lStatus.Width = pbStatus.Width;

			pMain.Width = ClientSize.Width - sbMain.Width;
			
			if (pStatus.Visible)
			{
				pMain.Height = ClientSize.Height - pStatus.Top - pStatus.Height ;
				pMain.Top = pStatus.Top + pStatus.Height;
			} else {
				pMain.Top = pStatus.Top; 
				pMain.Height = ClientSize.Height - pStatus.Top; 
			}

			pMainScroll.Left = 0;
			pMainScroll.Width = pMain.Width;
			// The content panel is one ItemControl.HEIGHT per row, so the scroll range equals the
			// content height.
			pMainScroll.Height = pMainScroll.Controls.Count * ItemControl.HEIGHT;
			
			foreach (Control c in pMainScroll.Controls) c.Width = pMain.Width;

			sbMain.Top = pMain.Top;
			sbMain.Left = ClientSize.Width - sbMain.Width;
			sbMain.Height = pMain.Height;
			// A page step moves 10 pixels less than the visible height.
			sbMain.Maximum = pMainScroll.Height;
			sbMain.LargeChange = pMain.Height - 10;
		}

		/// <summary>
		/// Updates the combo entries in place to match Options.services, then trims any extra
		/// entries. The old selection is kept if it is still in range; otherwise the last entry is
		/// selected, which is -1 when there are no services.
		/// </summary>
		void RefreshServicesList() {
            int old_selected_index = cbService.SelectedIndex;
			// add missing entries
			for (int i=0; i<Options.services.Count; i++) 
			{
				Service s = (Service)Options.services[i];

				if (i<cbService.Items.Count) 
					cbService.Items[i]=s.Name;
				else
					cbService.Items.Add(s.Name);
			}
			// remove extra entries
			while (cbService.Items.Count>Options.services.Count) cbService.Items.RemoveAt(cbService.Items.Count-1);

			if (old_selected_index<0 || old_selected_index>=cbService.Items.Count) {
				cbService.SelectedIndex=cbService.Items.Count-1;
			} else
				cbService.SelectedIndex=old_selected_index;
		}

		
		/// <summary>
		/// Keeps lQueue in step with the *.xml files in queue_folder. Entries whose file is gone
		/// are dropped, and files with an id not yet listed are loaded. Files that fail to load are
		/// skipped without a message. It ends by showing the queue count.
		/// </summary>
		void RefreshQueueList() 
		{
			// remove deleted files
			for (int i=0; i<lQueue.Count; i++) 
			{
				Message m = (Message)lQueue[i];
				if (!File.Exists(m.message_file_name)) 
				{
					lQueue.RemoveAt(i);
					// Steps back so the element that moved into slot i is checked too.
					i--;
				}
			}

			// add missing entries
			foreach (string item_str in Directory.GetFiles(Options.queue_folder, "*.xml")) 
			{
				try 
				{
					Message m = new Message();

					m.Load(item_str);

					bool msg_exists=false;

					// see if it's already in the list
					foreach (Message msg in lQueue) 
						if (msg.id==m.id) 
						{
							msg_exists = true;
							break;
						}
						
					// if it's ok, find proper place and add
					if (!msg_exists) 
					{
						bool added = false;
						
						// The new message goes before the first entry with a larger id. With ids
						// 3, 7 and 9, id 8 is inserted at index 2 and id 10 is appended.
						for (int i=0; i<lQueue.Count; i++) 
						{
							Message msg = (Message)lQueue[i];
							if (msg.id>m.id) 
							{
								lQueue.Insert(i, m);
								added=true;
								break;
							}
						}

						if (!added)
							lQueue.Add(m);
					}
				} catch (Exception)
				{
				}
			}

			setStatus(lQueue.Count==0 ? "No files in the queue" : lQueue.Count+" files in the queue");
			
		}

		/// <summary>
		/// Collects the selected service's *.npf and *.npfr files, sorts them newest first by
		/// creation time and deletes the oldest beyond max_issues_to_store. It then fills one
		/// ItemControl per row, reusing existing controls by position: every queued message first,
		/// whatever its service, then the files. Finally it removes surplus rows, resets the scroll
		/// and reselects file_index.
		/// </summary>
		void list_Refresh() 
		{
			int service_idx = cbService.SelectedIndex;
			// Without a valid selection, nothing is redrawn.
			if (service_idx<0 || service_idx>=Options.services.Count) return;
			Service s = (Service)Options.services[service_idx];


			string folder = Options.getServiceIssuesFolder(s.Name);

			ArrayList npfs = new ArrayList();
			ArrayList dates = new ArrayList();

			try 
			{
				string [] files = Directory.GetFiles(folder, "*.npf");
				foreach (string f in files) 
				{
					dates.Add(File.GetCreationTime(f));
					npfs.Add(f);
				}

				// ".npfr" names are files that have been read; FileAction renames a file to one by
				// appending "r".
				files = Directory.GetFiles(folder, "*.npfr");
				foreach (string f in files) 
				{
					dates.Add(File.GetCreationTime(f));
					npfs.Add(f);
				}

			} catch (Exception)
			{
			}


			// sort
			for (int i=0; i<dates.Count-1; i++)
			{
				// Exchange sort by descending date, swapping the file names along with the dates
				// so the two lists stay paired.
				for (int j=i+1; j<dates.Count; j++)
				{
					if ((DateTime)dates[j] > (DateTime)dates[i]) 
					{
						DateTime t = (DateTime)dates[j];
						dates[j] = dates[i];
						dates[i] = t;

						string f = (string)npfs[j];
						npfs[j]  = npfs[i];
						npfs[i]  = f;
					}
				}
			}

			// delete extra files
			while (npfs.Count>Options.max_issues_to_store) {
				// The oldest files sit at the end after the sort, so they are deleted first. Seven
				// files with a limit of 5 lose the two oldest.
				File.Delete((string)npfs[npfs.Count-1]);
				npfs.RemoveAt(npfs.Count-1);
			}



			// now display:
			int xx = 0;

			// xx counts the rows filled so far and is the index of the next control to reuse.
			for (int i=0; i<lQueue.Count; i++) 
			{
				Message m = (Message)lQueue[i];
				
				ItemControl ic = null;

				if (xx<pMainScroll.Controls.Count)
					ic = (ItemControl)pMainScroll.Controls[xx];
				else 
				{
					ic = new ItemControl();
					ic.Height = ItemControl.HEIGHT;
					ic.Width = pMain.Width;
					pMainScroll.Controls.Add(ic);
					ic.Left = 0;
					// A new control is placed directly below the previous last row.
					ic.Top = ItemControl.HEIGHT*(pMainScroll.Controls.Count-1);
				}

				// name, etc...
				ic.image = item_bitmaps[1];
				ic.line1 = m.parameters["title"].ToString();
				ic.line2 = m.GetIssueDate().ToString("dd-MMM-yy")+" Waiting...";
				// Action codes are those FileAction switches on: 0 view, 1 online, 2 delete. A
				// queued row offers only 2, which drops it from the queue.
				ic.actions = new int [] { 2 };
				// A null file marks a queued-message row; FileAction's delete case branches on it.
				ic.file = null;
				ic.message = m;
				ic.Invalidate();
				xx++;
			}
			
			foreach (string f in npfs)
			{
				// Group 1 is the paper name before the last space, and group 2 is a date of two
				// digits, three letters and two digits. Names that don't match get no row.
				Regex expr = new Regex(@"(.*) (\d{2}-\w{3}-\d{2}).npfr?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				Match m =  expr.Match(Path.GetFileName(f));
				if (!m.Success) continue;
				string paper = m.Groups[1].ToString();
				string date  = m.Groups[2].ToString();

				ItemControl ic = null;

				if (xx<pMainScroll.Controls.Count)
					ic = (ItemControl)pMainScroll.Controls[xx];
				else 
				{
					ic = new ItemControl();
					ic.Height = ItemControl.HEIGHT;
					ic.Width = pMain.Width;
					pMainScroll.Controls.Add(ic);
					ic.Left = 0;
					ic.Top = ItemControl.HEIGHT*(pMainScroll.Controls.Count-1);
				}

				// name, etc...
				ic.image = item_bitmaps[0];
				ic.line1 = paper;
				ic.line2 = date;
				ic.file = f;
				// Downloaded rows offer view, online and delete, cycled with Left and Right.
				ic.actions = new int [] { 0, 1, 2 };
				ic.message = null;
				ic.Invalidate();
				xx++;
			}
	
			while (pMainScroll.Controls.Count>xx) pMainScroll.Controls.RemoveAt(pMainScroll.Controls.Count-1);
			// A stored position past the new row count falls back to the first row.
			if (current_issue_index>pMainScroll.Controls.Count-1) 
				current_issue_index=0;
			pMainScroll.Top = 0;
			pMainScroll.Height = pMainScroll.Controls.Count*ItemControl.HEIGHT;
			
			sbMain.Minimum=0;
			sbMain.Maximum=pMainScroll.Height;
			sbMain.LargeChange = pMain.Height - 10;

			// Reselects the same index, clamped to the new row count.
			list_SelectIndex(file_index);
		}

		/// <summary>
		/// Adds one menu item per service, carrying that Service as its parameter; the menu is
		/// disabled when there are none.
		/// </summary>
		private void BuildOnLineMenu() 
		{
			menuOnLine.MenuItems.Clear();
			foreach (Service s in Options.services) {
				MenuItemWithParam item = new MenuItemWithParam(s);
				item.Text = s.Name;
				item.Click +=new EventHandler(menuOnLine_Click);
				menuOnLine.MenuItems.Add(item);
			}
			menuOnLine.Enabled = menuOnLine.MenuItems.Count>0;
		}

		/// <summary>
		/// Launches the executable at the fixed path with the clicked service's Url as its
		/// argument.
		/// </summary>
		private void menuOnLine_Click(object sender, System.EventArgs e)
		{
			MenuItemWithParam mi = sender as MenuItemWithParam;
			if (mi!=null) {
				Service s = (Service) mi.getParam();
            string app = "\\windows\\iexplore.exe";
            ProcessManager.CreateProcess(app, s.Url, null);
			}
		}

		/// <summary>
		/// Returns true at once when automatic cellular use is allowed. Otherwise it blocks
		/// auto-updates when the adapter data looks cellular. Callers evaluate it before starting
		/// an automatic run.
		/// </summary>
		private bool isConnectionAllowedForAutoUpdate() 
		{
			if (Options.allow_automatic_GPRS)
				return true;

			// do not switch the connection automatically
			bool cellular = false;

			try 
			{
				int buffer_size = 0;
				// With a null buffer the call only reports the size it needs; a result of 0 or 111
				// both go on to the real call.
				int res = GetAdaptersInfo(null, ref buffer_size);
				switch (res) 
				{
					case 0 :
					case 111 /* ERROR_BUFFER_OVERFLOW*/: 
						byte[] pAdapterInfo = new byte[buffer_size];
						
						res = GetAdaptersInfo(pAdapterInfo, ref buffer_size);

						// Check result
						if (res != 0)  
							throw new System.Exception("Error invoking GetAdaptersInfo() : "+res);

						// adapter name
						string Name = "";
						// Each string is read byte by byte from a fixed offset until a zero byte.
						for (int i=8; pAdapterInfo[i]!=0; i++) Name = Name + (Char)pAdapterInfo[i];

						string description = "";
						for (int i=8+260; pAdapterInfo[i]!=0; i++) description = description + (Char)pAdapterInfo[i];

						string Mac = "";
						for (int i=432; pAdapterInfo[i]!=0; i++) Mac = Mac + (Char)pAdapterInfo[i];

						// The type is taken from the single byte at a fixed offset.
						int Type = pAdapterInfo[416];

						// `cellular` is true when the first adapter looks like a cellular link. Only
						// the first adapter record in the buffer is inspected.
						cellular = Name.IndexOf("Cellular")>=0 || Type==23;

						break;
					
					default:
						throw new System.Exception("Error invoking GetAdaptersInfo() : "+res);
				};
			} catch (Exception e) 
			{
				// On failure `cellular` stays false, so the automatic update is allowed.
				MessageBox.Show("Error:"+e.Message);
			}

			return !cellular;
		}

		/* BEGIN for allow screen turn off */
		private void PreventSleeping(bool mode) 
		{
			// True starts timerKeepPower and makes one power call now. False only stops the timer.
			// Any exception is ignored.
			try 
			{
				timerKeepPower.Enabled = mode;
				if (mode)
					SetSystemPowerState(IntPtr.Zero, 0x00010000, 0);
			} catch
			{
			}
		}
		/* END for allow screen turn off */

		void setActiveMessage(Message m) 
		{
			// Touches only queued-message rows, matching them by reference. A null m gives every
			// row the waiting icon and leaves its text as it is. Otherwise the matching row shows
			// the downloading icon and text, and the others show waiting.
			foreach (ItemControl c in pMainScroll.Controls) 
			{
				if (c.message!=null) 
				{
					Bitmap b = null;
					if (m==null) 
						b = item_bitmaps[1]; 
					else 
					{
						if (c.message==m) 
						{
							b = item_bitmaps[2];
							c.line2 = c.message.GetIssueDate().ToString("dd-MMM-yy")+" Downloading...";
						}
						else
						{
							b = item_bitmaps[1];
							c.line2 = c.message.GetIssueDate().ToString("dd-MMM-yy")+" Waiting...";
						}
					}

					if (c.image!=b) 
					{
						c.image = b;
						c.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Invoke runs CancelProcess on the UI thread and blocks the caller until it returns.
		/// </summary>
		void CancelProcessSafe() 
		{
			Invoke(CancelDelegate);
		}

		/// <summary>
		/// Downloads only lQueue[0]. Each finished, skipped or failed message leads back here, and
		/// this repeats until the queue is empty, which ends the run through CancelProcessSafe.
		/// `current_url` picks which of the message's addresses to try and is reset when a new
		/// message starts.
		/// </summary>
		void StartDownloading() 
		{
			// An empty queue ends the run.
			if (lQueue.Count==0) 
			{
				CancelProcessSafe();
				status = ES.INIT;
				return;
			}

			try 
			{
				Message m = (Message)lQueue[0];
				// Kept when Callback retries the same message after a failed URL, so current_url
				// moves on to the next address.
				if (m!=status_params.message) current_url=0;
				setCurrentMessage(m);

				s = null;
				foreach (Service ss in Options.services)
					if (ss.Name==m.service_name) 
					{
						s = ss;
						break;
					}

				// A message whose service has been removed from Options stops the whole run.
				if (s==null)
					throw new Exception("Unknown service:"+m.service_name);


				// A message with 2 URLs that fail in turn reaches index 2 here, and the last
				// failure text ends the run.
				if (current_url >= m.urls.Count) 
				{
					throw new Exception(ext_error);
				}
				ext_error="";

				// The final file, or its read "r" form, already exists, so the queue entry and its
				// XML are dropped and the next message is tried.
				if (File.Exists(m.getFileName())) 
				{
					// this file is already here!
					lQueue.RemoveAt(0);
					File.Delete(m.message_file_name);
					StartDownloading();
					return;
				} 

				if (File.Exists(m.getFileName()+"r")) 
				{
					// this file is already here!
					lQueue.RemoveAt(0);
					File.Delete(m.message_file_name);
					StartDownloading();
					return;
				} 

				if (!Directory.Exists(Path.GetDirectoryName(m.getFileName()))) 
				{
					Directory.CreateDirectory(Path.GetDirectoryName(m.getFileName()));
				}
					
				// An existing .part file is reopened for resuming; the GET branch seeks to its end
				// before appending.
				if (File.Exists(m.getFileName()+".part")) 
					current_file = File.OpenWrite(m.getFileName()+".part");
				else
					current_file = File.Create(m.getFileName()+".part");

				req = (HttpWebRequest)HttpWebRequest.Create((string)m.urls[current_url]);
				req.UserAgent = "AlvaLin Mobile";
				req.ContentType = "text/xml;charset=\"utf-8\"";
				{
					// The Authorization header is "Basic " followed by the base64 of the ASCII
					// user:password text.
					string auth = s.User+":{SERVICE-PASSWORD-PLACEHOLDER}";
					byte [] bytes = System.Text.Encoding.ASCII.GetBytes(auth);
					req.Headers.Set("Authorization", "Basic "+Convert.ToBase64String(bytes, 0, bytes.Length));
					// HEAD comes first, to learn Content-Length and compare it with the .part
					// size.
					req.Method = "HEAD";
					req.AllowAutoRedirect = true;
					req.AllowWriteStreamBuffering=true;
					
					status=ES.GET_LENGTH_GET_RESPONSE; 
					setStatus("Preparing '"+m.parameters["title"]+"'"); 
					req.BeginGetResponse(new 
						AsyncCallback(Callback), ASyncStatus); 
				}
			} catch (Exception e)
			{
				error_text = e.Message;
				CancelProcessSafe(); 
			}
		}

		private void Callback(IAsyncResult asynchronousResult ) 
		{
			// All async completions arrive here; the lock keeps two of them from running the
			// switch at the same time.
			lock (this)
			{
				// Set by CancelProcess. Everything in flight is closed and no further request is
				// started.
				if (need_to_stop) 
				{
					if (req!=null) {try{req.Abort();}catch{};req=null;}
					if (stream!=null) {try{stream.Close();}catch{};stream=null;}
					if (res!=null) {try{res.Close();}catch{};res=null;}
					if (current_file!=null) {current_file.Close(); current_file=null;}
					status=ES.INIT;
					return;
				}

				// now different possibilities: 

				switch (status) 
				{
					case ES.LIST_REQUEST_STREAM:
						// got stream
						try 
						{
							// Writes the prepared XML into the request body, then waits for the
							// reply.
							stream = req.EndGetRequestStream(asynchronousResult);
							xml.Save(stream);
							stream.Close();
							
							status=ES.LIST_GET_RESPONSE; 
							setStatus("Receiving data from service '"+s.Name+"' ..."); 
							req.BeginGetResponse(new 
								AsyncCallback(Callback), ASyncStatus); 
						} catch (Exception e)
						{
							error_text = e.Message;
							CancelProcessSafe(); 
						}
						break;

					case ES.LIST_GET_RESPONSE:
						// got list

						try 
						{
							// ProcessListResponse starts the next request from this thread. The
							// list redraw is invoked only after that request is sent.
							res = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
							stream = res.GetResponseStream();
							rxml = new XmlDocument();
							rxml.Load(stream);
							res.Close();

							// read the list
							ProcessListResponse(rxml);
							Invoke(ListUpdateDelegate);

						} catch (Exception e)
						{
							error_text = e.Message;
							CancelProcessSafe(); 
						}
						break;

					case ES.LIST_DELETE_REQUEST_STREAM:
						// got stream
						try 
						{
							// The delete request follows the same two steps as the list request.
							stream = req.EndGetRequestStream(asynchronousResult);
							xml.Save(stream);
							stream.Close();
							
							status=ES.LIST_DELETE_GET_RESPONSE; 
							setStatus("Receiving data from service '"+s.Name+"' ..."); 
							req.BeginGetResponse(new 
								AsyncCallback(Callback), ASyncStatus); 
						} catch (Exception e)
						{
							error_text = e.Message;
							CancelProcessSafe(); 
						}
						break;

					case ES.LIST_DELETE_GET_RESPONSE:
						// got list
						try 
						{
							res = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
							stream = res.GetResponseStream();
							rxml = new XmlDocument();
							rxml.Load(stream);
							res.Close();

							// read the list
							ProcessListDeleteResponse(rxml);

						} catch (Exception e)
						{
							error_text = e.Message;
							CancelProcessSafe(); 
						}
						break;

					case ES.GET_LENGTH_GET_RESPONSE:
						// response to HEAD is gained
						try 
						{
							// A missing or non-numeric Content-Length throws and is handled like a
							// failed URL.
							res = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
							stream = res.GetResponseStream();

							current_file_length =int.Parse(res.GetResponseHeader("Content-Length"));

							res.Close();

							Message m = (Message)lQueue[0];

							// 51200 bytes held of 204800 gives 25. A Content-Length of 0 throws a
							// division by zero and also counts as a failed URL.
							int pr = (int)(current_file.Length * 100 / current_file_length);
							setStatus(null, pr);
							// The .part file already holds the whole length, so the message is
							// removed and the file gets its final name.
							if (current_file.Length >= current_file_length) 
							{
								// all done
								lQueue.RemoveAt(0);
								File.Delete(m.message_file_name);

								current_file.Close();
								// Renaming .part to the final name is what later makes
								// StartDownloading skip this message.
								File.Move(m.getFileName()+".part", m.getFileName());
								this.Invoke(ListUpdateDelegate);

								// Continues with the next queued message.
								StartDownloading();

								error_text = "";

							} else {
								// continue requests

								req = (HttpWebRequest)HttpWebRequest.Create((string)m.urls[current_url]);
								req.UserAgent = "AlvaLin Mobile";
								req.ContentType = "text/xml;charset=\"utf-8\"";

								req.AllowAutoRedirect = true;
								req.AllowWriteStreamBuffering=true;
								string auth = s.User+":{SERVICE-PASSWORD-PLACEHOLDER}";
								byte [] bytes = System.Text.Encoding.ASCII.GetBytes(auth);
								req.Headers.Set("Authorization", "Basic "+Convert.ToBase64String(bytes, 0, bytes.Length));

								// With 51200 bytes held, the request asks for a range starting at
								// 51200, and new bytes are appended after them.
								if (current_file.Length>0) // we already have something!
								{
									req.AddRange((int)current_file.Length);
									current_file.Seek(0, SeekOrigin.End);
								}
	
								req.Method = "GET";

								status=ES.DOWNLOAD_GET_RESPONSE; 
								setStatus("Requesting for file...");
								req.BeginGetResponse(new 
									AsyncCallback(Callback), ASyncStatus); 
							}

						} catch (Exception e) 
						{
							// Handles are closed before the retry because StartDownloading reopens
							// the .part file for the next URL.
							error_text=ext_error = e.Message;
							try 
							{
								if (stream!=null) stream.Close();
								if (res!=null) res.Close();
								if (current_file!=null) current_file.Close();
							} catch (Exception){}

							// try another url
							current_url++;
							StartDownloading();
						}
						break;

					case ES.DOWNLOAD_GET_RESPONSE:
						// data is negotiated
						try 
						{
							res = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
							stream = res.GetResponseStream();

							// A status of 300 or above is treated like a failed URL.
							if ((int)res.StatusCode>=300) 
							{
								throw new Exception("HTTP Error: "+res.StatusCode);
							}

							// A full 200 reply to a range request means the server is resending
							// everything, so the stored bytes are dropped and writing starts again
							// at 0.
							if (res.StatusCode!=HttpStatusCode.PartialContent && current_file.Length>0) 
							{
								// issue the whole file
								current_file.SetLength(0);
							}

							status=ES.DOWNLOAD_READING; 
							setStatus("Downloading file...");
							stream.BeginRead(bytes, 0, size, new AsyncCallback(
								Callback), ASyncStatus);

						} catch (Exception e)
						{
							error_text=ext_error = e.Message;
							try 
							{
								if (stream!=null) stream.Close();
								if (res!=null) res.Close();
								if (current_file!=null) current_file.Close();
							} catch (Exception){}

							// try another url
							current_url++;
							StartDownloading();
						}
						break;

					case ES.DOWNLOAD_READING: 
						// finished reading!
						try 
						{
							// Each read appends up to 4096 bytes, then either finishes, retries or
							// reads again.
							int out_size = stream.EndRead(asynchronousResult);
							
							if (out_size>0) 
							{
								// there is bytes to write!
								current_file.Write(bytes,0,out_size);

								int pr = (int)(current_file.Length * 100 / current_file_length);
								Message m = (Message)lQueue[0];
								// Size in KB is rounded up: 204800 bytes shows 200 and 204801
								// shows 201.
								setStatus(string.Format("{0}% of {1}KB {2}", pr, (current_file_length+1023)/1024, m.parameters["title"]), pr);
							} 

							// Complete: clean up, rename the .part file, redraw and move to the
							// next message.
							if (current_file.Length>=current_file_length) 
							{
								// all done!
								Message m = (Message)lQueue[0];
								lQueue.RemoveAt(0);
								File.Delete(m.message_file_name);

								current_file.Close();
								stream.Close();
								error_text = "";
								res.Close();

								File.Move(m.getFileName()+".part", m.getFileName());
								
								this.Invoke(ListUpdateDelegate);
								
								StartDownloading();
								
							} else if (out_size==0)
							{	
								// failure somewhere before. Try another url
								current_file.Close();
								// The stream ended before Content-Length. The .part file keeps its
								// bytes, so the next URL resumes from them through HEAD and the
								// range header.
								stream.Close();
								error_text = "";
								res.Close();
								current_url++;
								StartDownloading();
							} else 
							{
								// read more
								stream.BeginRead(bytes, 0, size, new AsyncCallback(
									Callback), ASyncStatus);
							}

						} catch (Exception e)
						{
							// Any read or write failure also moves to the next URL.
							error_text=ext_error = e.Message;
							try 
							{
								if (stream!=null) stream.Close();
								if (res!=null) res.Close();
								if (current_file!=null) current_file.Close();
							} catch (Exception){}

							// try another url
							current_url++;
							StartDownloading();
						}
						break;
				}
			}
		}

		/// <summary>
		/// Clamps to the row range; with no rows, Max gives 0 and Min gives -1, so file_index
		/// becomes -1. Every row's action choice is reset to its first entry.
		/// </summary>
		void list_SelectIndex(int index) 
		{
			index = Math.Max(index,0);
			index = Math.Min(index, pMainScroll.Controls.Count-1);

			for (int i=0; i<pMainScroll.Controls.Count; i++) 
			{
				ItemControl ic = (ItemControl)pMainScroll.Controls[i];
				ic.action_index = 0;
				ic.select(i==index);
			}
			file_index=index;

			list_MakeVisible(index);
		}

		/// <summary>
		/// If the row is above the view, it is scrolled to the top edge. If it is below, it is
		/// aligned to the bottom edge: a row at Top 200 and Height 40 in a 120-pixel view sets the
		/// value to 120.
		/// </summary>
		void list_MakeVisible(int index) 
		{
			index = Math.Max(index,0);
			index = Math.Min(index, pMainScroll.Controls.Count-1);
			if (index>=0)
			{
				ItemControl ic = (ItemControl) pMainScroll.Controls[index];
				if (ic.Top + pMainScroll.Top<0)
				{
					sbMain.Value = ic.Top;
				} else if (ic.Top + pMainScroll.Top + ic.Height > pMain.Height) 
				{
					sbMain.Value = ic.Top + ic.Height - pMain.Height;				
				}
			}
		}

		/// <summary>
		/// Handles a get-messages reply. An error code goes to Helper. A required-version newer
		/// than this build throws, which Callback turns into the run's error. Each newspaper
		/// message becomes a Message with id, service, queue file path, parameters and URLs. Every
		/// listed id is then confirmed with a delete request, or the pass moves to the next service
		/// when there are none.
		/// </summary>
		void ProcessListResponse(XmlDocument rxml) 
		{
			ArrayList ids_to_delete = new ArrayList();
			
			foreach (XmlNode node in rxml.DocumentElement.ChildNodes)
			{
				switch (node.Name) 
				{
					case "error-code": 
						// processing registration errors
						Helper.processRegistrationErrorCode(int.Parse(node.InnerText));
						break;

					case "versions": 
						foreach (XmlNode nd in node.ChildNodes)
						{
							if (nd.Name=="required-version") 
							{
								string req_version = nd.InnerText;
								// Version compares numerically, so a required 1.10 is newer than
								// 1.9.
								if (new Version(req_version) > new Version(Options.getVersion()))
									throw new Exception("New version of the AlvaLin is required! Please install at least version "+req_version);
							}
						}
						break;

					case "response": 
						foreach (XmlNode n in node.ChildNodes)
						{
							if (n.Name=="message" && n.Attributes["type"].Value=="newspaper") 
							{
								// a single issue
								Message m = new Message();
								m.id = int.Parse(n.Attributes["id"].Value);
								m.service_name = s.Name;
								// The id-based name matches the *.xml scan in RefreshQueueList.
								m.message_file_name = Path.Combine(Options.queue_folder, m.id+".xml");

								foreach (XmlNode nn in n.ChildNodes) {
									if (nn.Name=="issue-id")
										m.parameters["issue-id"]=nn.InnerText;
									if (nn.Name=="title")
										m.parameters["title"]=nn.InnerText;
									if (nn.Name=="country")
										m.parameters["country"]=nn.InnerText;
									if (nn.Name=="language")
										m.parameters["language"]=nn.InnerText;
									if (nn.Name=="get-license-url")
										m.urls.Add(nn.InnerText);
								}

								bool msg_exists=false;

								// see if it's already in the list
								for (int i=0; i<lQueue.Count; i++) 
								{
									Message msg = (Message)lQueue[i];
									if (msg.id==m.id) {
										msg_exists = true;
										break;
									}
								}

								if (!msg_exists) 
								{
									m.flash();	
									lQueue.Add(m);

									// restrict number of issues
									while (lQueue.Count > Options.max_issues_at_once) 
									{
										// Drops the oldest queue entry and its file. With a limit
										// of 3 and 3 queued, adding one removes index 0.
										Message msg = (Message)lQueue[0];
										lQueue.RemoveAt(0);
										File.Delete(msg.message_file_name);
									}
								}

								// Duplicates are listed too, so the server is asked to delete
								// every message it sent.
								ids_to_delete.Add(m.id);
							}
						}
						break;
				}
			}

			if (ids_to_delete.Count>0) 
			{
				SendRequestForDeleteFromList(ids_to_delete);
			} else {
				service_index++;
				SendRequestForTheList();
			}
		}

		/// <summary>
		/// Only error codes, at the top level or inside response, are acted on; the pass then
		/// always moves to the next service.
		/// </summary>
		void ProcessListDeleteResponse(XmlDocument rxml) 
		{
			ArrayList ids_to_delete = new ArrayList();
			
			foreach (XmlNode node in rxml.DocumentElement.ChildNodes)
			{
				switch (node.Name) 
				{
					case "error-code": 

						// processing registration errors
						Helper.processRegistrationErrorCode(int.Parse(node.InnerText));
						break;

					case "response": 

						foreach (XmlNode n in node.ChildNodes)
						{
							if (n.Name=="error-code") 
							{
								// processing registration errors
								Helper.processRegistrationErrorCode(int.Parse(n.InnerText));
							}
						}
						break;
				}
			}

			service_index++;
			SendRequestForTheList();
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			// Cancels first, so pending callbacks abort instead of running on after exit.
			CancelProcessSafe();
			Application.Exit();
		}

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			string text = string.Format("Version: {0}\n\rSmartPhone Edition\n\rCopyright 2006 (c) IxleRio Inc.", Options.getVersion());

			MessageBox.Show(text, "AlvaLin Mobile", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
		}

		private void menuOptionsServices_Click(object sender, System.EventArgs e)
		{
			OptionsServicesForm osf = new OptionsServicesForm();
			osf.ShowDialog();
			// The combo and the online menu are rebuilt from whatever the dialog left in
			// Options.services.
			RefreshServicesList();
			BuildOnLineMenu();
		}

		private void menuUpdate_Click(object sender, System.EventArgs e)
		{
			// Update is disabled until CancelProcess re-enables it at the end of the run.
			if (status==ES.INIT) 
			{
				setStatus("", 0); 
				showStatusPanel(true); 
				service_index=0;
				PreventSleeping(true);
				menuUpdate.Enabled = false;
				SendRequestForTheList();
			}
		}

		private void menuOrderSubscribe_Click(object sender, System.EventArgs e)
		{
			if (cbService.SelectedIndex>=0) 
			{
				SubscriptionForm sf = new SubscriptionForm((Service)Options.services[cbService.SelectedIndex]);
				sf.ShowDialog();
			
				bool update = sf.need_update;
				sf = null; GC.Collect();

				// The dialog can ask for an update through need_update; one is started only when
				// idle.
				if (update && status == ES.INIT)
				{
					setStatus("", 0); 
					showStatusPanel(true); 
					service_index=0;
					PreventSleeping(true);
					SendRequestForTheList();
				}
			}

		}

		private void lStatus_ParentChanged(object sender, System.EventArgs e)
		{
		}

		private void timerUpdate_Tick(object sender, System.EventArgs e)
		{
			// Ticks every 5 minutes. With auto_update_minutes at 30, an update starts on the first
			// tick after 30 minutes from list_ipdate, so the real gap is 30 to 35 minutes.
			if (Options.auto_update && isConnectionAllowedForAutoUpdate() && list_ipdate.AddMinutes(Options.auto_update_minutes) < DateTime.Now && !do_not_do_update && status==ES.INIT) 
			{
				PreventSleeping(true);
				setStatus("", 0); 
				showStatusPanel(true); 
				service_index=0;
				SendRequestForTheList();
			}
		}

		private void timerKeepPower_Tick(object sender, System.EventArgs e)
		{
			try 
			{
				// Repeats the power call every 9 seconds while a run keeps the timer enabled.
				SetSystemPowerState(IntPtr.Zero, 0x00010000, 0);
			} catch 
			{
			}
		}

		private void AlvaLin_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// The list's keys stop here; the focused service box would take them as well.
			e.Handled = e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left ||
				e.KeyCode == Keys.Right || e.KeyCode == Keys.Return;
			switch (e.KeyCode) 
			{
				case Keys.Down :
					list_SelectIndex(file_index + 1);
					break;

				case Keys.Up : 
					list_SelectIndex(file_index - 1);
					break;

				case Keys.Right :
					if (file_index<0 || file_index>=this.pMainScroll.Controls.Count) break;
					ItemControl ic = (ItemControl)pMainScroll.Controls[file_index];
					// Action choices wrap: with 3 actions, Right from 2 goes to 0.
					ic.action_index = (ic.action_index + 1) % ic.actions.Length;
					ic.Invalidate();
					break;
				
				case Keys.Left :
					if (file_index<0 || file_index>=this.pMainScroll.Controls.Count) break;
					ItemControl ic1 = (ItemControl)pMainScroll.Controls[file_index];
					// Adding Length before subtracting keeps the result non-negative: Left from 0
					// with 3 actions gives (0+3-1)%3 = 2.
					ic1.action_index = (ic1.action_index + ic1.actions.Length - 1) % ic1.actions.Length;
					ic1.Invalidate();
					break;
				
				case Keys.Return :
					if (file_index>=0 && file_index<this.pMainScroll.Controls.Count) 
					{
						ItemControl ics = (ItemControl)pMainScroll.Controls[file_index];
						FileAction(ics);
					}
					break;
				
			}
		}

		void FileAction(ItemControl item) 
		{
			MobileNewspaperFile mnp = null;

			// Acts on the action chosen on the selected row.
			switch (item.actions[item.action_index]) 
			{
				case 0:	
				{
					// view

					// first, mark the file as read if it is not yet
					if (!item.file.EndsWith("r")) 
					{
						// Renaming to the "r" form marks the file as read before it is opened, and
						// list_Refresh then lists it among the read files.
						File.Move(item.file, item.file+"r");
						item.file += "r";
						item.Invalidate();
					}

					mnp = new MobileNewspaperFile();
					if (mnp.Open(item.file)) 
					{
						PageViewer pv = new PageViewer(mnp);
						
						// The flag stays set for as long as the modal viewer is open.
						do_not_do_update = true;
						pv.ShowDialog();
						do_not_do_update = false;

						mnp=null;
						pv=null;
						GC.Collect();
					} else 
						MessageBox.Show("Cannot open file...", 
							"Error", 
							MessageBoxButtons.OK, 
							MessageBoxIcon.Exclamation, 
							MessageBoxDefaultButton.Button1);
				}
					break;

				case 1:	
				{
					// view on line
					// speak
					if (cbService.SelectedIndex>=0) 
					{
						string app = "\\windows\\wmplayer.exe";
						string s1 = ((Service)Options.services[cbService.SelectedIndex]).Url;
						// Removing index 4 turns "https:" into "http:".
						if (s1.ToLower().StartsWith("https:")) 
							s1 = s1.Remove(4,1); // delete that 's'
						
						// get issue
						mnp = new MobileNewspaperFile();
						if (mnp.Open(item.file)) 
						{
							string issue = mnp.getIssueId();
							// Uses the service selected in the combo, not necessarily the row's
							// own service.
							string url = s1 + "/pressdisplay/services/mr.ashx?issue=" + issue;
							ProcessManager.CreateProcess(app, url, null);

							mnp=null;
							GC.Collect();
						}
					}
				}
					break;

				case 2:
				{
					// delete
					if (item.file!=null)
					{
						if (MessageBox.Show("Are you sure you want to delete '"+item.line1+"' "+item.line2+
							" ?", "Confirmation", 
							MessageBoxButtons.YesNo, 
							MessageBoxIcon.Question, 
							MessageBoxDefaultButton.Button2)==DialogResult.Yes) 
						{
							File.Delete(item.file);
							this.list_Refresh();
						}
					} else 
					{
						if (MessageBox.Show("Are you sure you DO NOT want to download '"+item.line1+"' "+item.line2+
							" ?", "Confirmation", 
							MessageBoxButtons.YesNo, 
							MessageBoxIcon.Question, 
							MessageBoxDefaultButton.Button2)==DialogResult.Yes) 
						{
							// Compared by reference with the message being downloaded. Any other
							// queued message is simply removed with its XML file.
							if (item.message!=status_params.message) 
							{
								lQueue.Remove(item.message);
								File.Delete(item.message.message_file_name);
								this.list_Refresh();
							} 
							else 
							{
								if (MessageBox.Show("The message is currently downloading. Do you want to cancel the downloading process ?", "Confirmation", 
									MessageBoxButtons.YesNo, 
									MessageBoxIcon.Question, 
									MessageBoxDefaultButton.Button2)==DialogResult.Yes) 
								{
									error_text = "";
									// Cancelling sets need_to_stop, so the pending callback closes
									// the download and leaves the .part file in place.
									CancelProcess();
									showStatusPanel(false);
								}
							}
						}
					} 
				}
					break;
			}
		}

		/// <summary>
		/// Launches the player executable with a URL built from the fixed host, the issue and the
		/// article id.
		/// </summary>
		public static void startSpeechStream(string issue, string article_id, string language) {
				string app = "\\windows\\wmplayer.exe";
				string s1 = "http://www.newsservice.example";
				s1 = s1 + @"/pressdisplay/services/mr.ashx?issue=" + issue + @"&articleId=" + article_id;
				ProcessManager.CreateProcess(app, s1, null);
		}

		private void sbMain_ValueChanged(object sender, System.EventArgs e)
		{
			// Scrolling moves the content panel up by the bar's value: 120 puts its top at -120.
			pMainScroll.Top = -sbMain.Value;
			pMain.Invalidate();
		}

		private void menuOptionsDownload_Click(object sender, System.EventArgs e)
		{
			OptionsDownloadForm odf = new OptionsDownloadForm();
			odf.ShowDialog();
		}

		/// <summary>
		/// Index into the current message's urls; Callback raises it after each failed URL.
		/// </summary>
		int current_url = 0;
		/// <summary>
		/// Service of the request in progress, shared by the list pass and the downloads.
		/// </summary>
		Service s = null;
		/// <summary>
		/// Open .part stream of the current download.
		/// </summary>
		FileStream current_file = null;
		/// <summary>
		/// Content-Length from the last HEAD reply.
		/// </summary>
		int current_file_length=0;
		bool need_to_stop=false;
		/// <summary>
		/// These in-flight objects are shared across Callback steps and are closed on cancel or
		/// failure.
		/// </summary>
		Stream stream = null;
		HttpWebRequest req;
		HttpWebResponse res;
		/// <summary>
		/// Position of the list pass in Options.services.
		/// </summary>
		int service_index=0;
		int current_issue_index=0;
		private System.Windows.Forms.Panel pControl;
		private System.Windows.Forms.ComboBox cbService;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel pStatus;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Panel pMain;
		private System.Windows.Forms.ProgressBar pbStatus;
		private System.Windows.Forms.Label lStatus;
		private System.Windows.Forms.VScrollBar sbMain;
		private System.Windows.Forms.ImageList ilListItem;
		private System.Windows.Forms.Panel pMainScroll;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuUpdate;
		private System.Windows.Forms.MenuItem menuOnLine;
		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.MenuItem menuAbout;
		private System.Windows.Forms.MenuItem menuOptions;
		private System.Windows.Forms.MenuItem menuOptionsServices;
		private System.Windows.Forms.MenuItem menuOptionsDownload;
		private System.Windows.Forms.MenuItem menuOptionsAutoUpdate;
		private System.Windows.Forms.MenuItem menuOrderSubscribe;
		public System.Windows.Forms.ImageList ilActions;
		private System.Windows.Forms.ImageList ilSubscriptions;
		private System.Windows.Forms.Timer timerKeepPower;
		private System.Windows.Forms.Timer timerUpdate;

		public System.EventHandler StatusUpdateDelegate;
		public System.EventHandler ListUpdateDelegate;
		public System.EventHandler CancelDelegate;

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlvaLin));
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuFile = new System.Windows.Forms.MenuItem();
            this.menuOnLine = new System.Windows.Forms.MenuItem();
            this.menuAbout = new System.Windows.Forms.MenuItem();
            this.menuOptions = new System.Windows.Forms.MenuItem();
            this.menuOptionsServices = new System.Windows.Forms.MenuItem();
            this.menuOptionsDownload = new System.Windows.Forms.MenuItem();
            this.menuOptionsAutoUpdate = new System.Windows.Forms.MenuItem();
            this.menuOrderSubscribe = new System.Windows.Forms.MenuItem();
            this.menuExit = new System.Windows.Forms.MenuItem();
            this.menuUpdate = new System.Windows.Forms.MenuItem();
            this.pControl = new System.Windows.Forms.Panel();
            this.cbService = new System.Windows.Forms.ComboBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pStatus = new System.Windows.Forms.Panel();
            this.pbStatus = new System.Windows.Forms.ProgressBar();
            this.lStatus = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pMain = new System.Windows.Forms.Panel();
            this.pMainScroll = new System.Windows.Forms.Panel();
            this.sbMain = new System.Windows.Forms.VScrollBar();
            this.ilListItem = new System.Windows.Forms.ImageList();
            this.ilActions = new System.Windows.Forms.ImageList();
            this.ilSubscriptions = new System.Windows.Forms.ImageList();
            this.timerKeepPower = new System.Windows.Forms.Timer();
            this.timerUpdate = new System.Windows.Forms.Timer();
            this.pControl.SuspendLayout();
            this.pStatus.SuspendLayout();
            this.pMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuFile);
            this.mainMenu.MenuItems.Add(this.menuUpdate);
            // 
            // menuFile
            // 
            this.menuFile.MenuItems.Add(this.menuOnLine);
            this.menuFile.MenuItems.Add(this.menuAbout);
            this.menuFile.MenuItems.Add(this.menuOptions);
            this.menuFile.MenuItems.Add(this.menuOrderSubscribe);
            this.menuFile.MenuItems.Add(this.menuExit);
            this.menuFile.Text = "File";
            // 
            // menuOnLine
            // 
            this.menuOnLine.Enabled = false;
            this.menuOnLine.Text = "Online";
            // 
            // menuAbout
            // 
            this.menuAbout.Text = "About...";
            this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
            // 
            // menuOptions
            // 
            this.menuOptions.MenuItems.Add(this.menuOptionsServices);
            this.menuOptions.MenuItems.Add(this.menuOptionsDownload);
            this.menuOptions.MenuItems.Add(this.menuOptionsAutoUpdate);
            this.menuOptions.Text = "Options";
            // 
            // menuOptionsServices
            // 
            this.menuOptionsServices.Text = "Services...";
            this.menuOptionsServices.Click += new System.EventHandler(this.menuOptionsServices_Click);
            // 
            // menuOptionsDownload
            // 
            this.menuOptionsDownload.Text = "Download...";
            this.menuOptionsDownload.Click += new System.EventHandler(this.menuOptionsDownload_Click);
            // 
            // menuOptionsAutoUpdate
            // 
            this.menuOptionsAutoUpdate.Text = "Auto Update...";
            this.menuOptionsAutoUpdate.Click += new System.EventHandler(this.menuOptionsAutoUpdate_Click);
            // 
            // menuOrderSubscribe
            // 
            this.menuOrderSubscribe.Text = "Order/Subscribe";
            this.menuOrderSubscribe.Click += new System.EventHandler(this.menuOrderSubscribe_Click);
            // 
            // menuExit
            // 
            this.menuExit.Text = "Exit";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // menuUpdate
            // 
            this.menuUpdate.Text = "Update";
            this.menuUpdate.Click += new System.EventHandler(this.menuUpdate_Click);
            // 
            // pControl
            // 
            this.pControl.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
            this.pControl.Controls.Add(this.cbService);
            this.pControl.Controls.Add(this.pictureBox1);
            this.pControl.Location = new System.Drawing.Point(0, 0);
            this.pControl.Name = "pControl";
            this.pControl.Size = new System.Drawing.Size(176, 24);
            // 
            // cbService
            // 
            this.cbService.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbService.Location = new System.Drawing.Point(24, 1);
            this.cbService.Name = "cbService";
            this.cbService.Size = new System.Drawing.Size(149, 22);
            this.cbService.TabIndex = 1;
            this.cbService.SelectedIndexChanged += new System.EventHandler(this.ListUpdate);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(24, 24);
            // 
            // pStatus
            // 
            this.pStatus.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
            this.pStatus.Controls.Add(this.pbStatus);
            this.pStatus.Controls.Add(this.lStatus);
            this.pStatus.Controls.Add(this.pictureBox2);
            this.pStatus.Location = new System.Drawing.Point(0, 30);
            this.pStatus.Name = "pStatus";
            this.pStatus.Size = new System.Drawing.Size(176, 36);
            this.pStatus.Visible = false;
            // 
            // pbStatus
            // 
            this.pbStatus.Location = new System.Drawing.Point(24, 22);
            this.pbStatus.Name = "pbStatus";
            this.pbStatus.Size = new System.Drawing.Size(152, 8);
            // 
            // lStatus
            // 
            this.lStatus.Font = new System.Drawing.Font("Segoe Condensed", 7F, System.Drawing.FontStyle.Regular);
            this.lStatus.ForeColor = System.Drawing.Color.White;
            this.lStatus.Location = new System.Drawing.Point(24, 2);
            this.lStatus.Name = "lStatus";
            this.lStatus.Size = new System.Drawing.Size(152, 16);
            this.lStatus.Text = "label1";
            this.lStatus.ParentChanged += new System.EventHandler(this.lStatus_ParentChanged);
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(4, 10);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(16, 16);
            // 
            // pMain
            // 
            this.pMain.BackColor = System.Drawing.Color.Gainsboro;
            this.pMain.Controls.Add(this.pMainScroll);
            this.pMain.Location = new System.Drawing.Point(0, 72);
            this.pMain.Name = "pMain";
            this.pMain.Size = new System.Drawing.Size(79, 85);
            // 
            // pMainScroll
            // 
            this.pMainScroll.Location = new System.Drawing.Point(4, 17);
            this.pMainScroll.Name = "pMainScroll";
            this.pMainScroll.Size = new System.Drawing.Size(40, 40);
            // 
            // sbMain
            // 
            this.sbMain.Location = new System.Drawing.Point(167, 72);
            this.sbMain.Name = "sbMain";
            this.sbMain.Size = new System.Drawing.Size(6, 100);
            this.sbMain.TabIndex = 3;
            this.sbMain.ValueChanged += new System.EventHandler(this.sbMain_ValueChanged);
            // 
            // ilListItem
            // 
            this.ilListItem.ImageSize = new System.Drawing.Size(32, 32);
            this.ilListItem.Images.Clear();
            this.ilListItem.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.ilListItem.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.ilListItem.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            // 
            // ilActions
            // 
            this.ilActions.Images.Clear();
            this.ilActions.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
            this.ilActions.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
            this.ilActions.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
            // 
            // ilSubscriptions
            // 
            this.ilSubscriptions.ImageSize = new System.Drawing.Size(16, 16);
            // 
            // timerKeepPower
            // 
            this.timerKeepPower.Interval = 9000;
            this.timerKeepPower.Tick += new System.EventHandler(this.timerKeepPower_Tick);
            // 
            // timerUpdate
            // 
            this.timerUpdate.Enabled = true;
            this.timerUpdate.Interval = 300000;
            this.timerUpdate.Tick += new System.EventHandler(this.timerUpdate_Tick);
            // 
            // AlvaLin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.sbMain);
            this.Controls.Add(this.pMain);
            this.Controls.Add(this.pStatus);
            this.Controls.Add(this.pControl);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.Name = "AlvaLin";
            this.Text = "AlvaLin";
            this.Resize += new System.EventHandler(this.AlvaLin_Resize);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AlvaLin_KeyDown);
            this.Load += new System.EventHandler(this.AlvaLin_Load);
            this.pControl.ResumeLayout(false);
            this.pStatus.ResumeLayout(false);
            this.pMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void menuOptionsAutoUpdate_Click(object sender, System.EventArgs e)
		{
			OptionsAutoUpdate oa = new OptionsAutoUpdate();
			oa.ShowDialog();
		}

		public struct IPAddrString
		{
			public IntPtr NextPointer;
			public int a1,a2,a3,a4;
			public int b1,b2,b3,b4;
			public int Context;
		}
	}
}
