/*
 * Registers and unregisters this device with a subscription server through a small form. The
 * constructor either loads a stored service by index or starts blank. UpdateFiledsStatus then
 * switches the form between an editable Authorize mode and a locked Deauthorize mode, depending on
 * whether that service has an activation number. menuAuthorize_Click builds an XML request, posts
 * it to Options.service_url, reads the reply, and adds or removes a Service in the shared
 * Options.services list. Registration can take two round trips: the first reply lists the
 * available service names, and the method calls itself again once a name is chosen.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using System.Net;
using System.IO;
using System.Xml;

namespace NorlaVan
{
	public class AuthorizationForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label lUser;
		private System.Windows.Forms.TextBox tbUser;
		private System.Windows.Forms.MenuItem menuAuthorize;
		private System.Windows.Forms.Label lPassword;
		private System.Windows.Forms.TextBox tbPassword;
		private System.Windows.Forms.Label lClientName;
		private System.Windows.Forms.TextBox tbClientName;
		private System.Windows.Forms.MenuItem menuClose;
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuAuthorize = new System.Windows.Forms.MenuItem();
			this.lUser = new System.Windows.Forms.Label();
			this.tbUser = new System.Windows.Forms.TextBox();
			this.lPassword = new System.Windows.Forms.Label();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.lClientName = new System.Windows.Forms.Label();
			this.tbClientName = new System.Windows.Forms.TextBox();
			this.menuClose = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuAuthorize);
			this.mainMenu1.MenuItems.Add(this.menuClose);
			// 
			// menuAuthorize
			// 
			this.menuAuthorize.Text = "Authorize";
			this.menuAuthorize.Click += new System.EventHandler(this.menuAuthorize_Click);
			// 
			// lUser
			// 
			this.lUser.Location = new System.Drawing.Point(4, 13);
			this.lUser.Name = "lUser";
			this.lUser.Size = new System.Drawing.Size(46, 22);
			this.lUser.Text = "User:";
			// 
			// tbUser
			// 
			this.tbUser.Location = new System.Drawing.Point(56, 13);
			this.tbUser.Name = "tbUser";
			this.tbUser.Size = new System.Drawing.Size(117, 22);
			this.tbUser.TabIndex = 1;
			// 
			// lPassword
			// 
			this.lPassword.Location = new System.Drawing.Point(4, 49);
			this.lPassword.Name = "lPassword";
			this.lPassword.Size = new System.Drawing.Size(73, 22);
			this.lPassword.Text = "Password:";
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(83, 49);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(90, 22);
			this.tbPassword.TabIndex = 3;
			// 
			// lClientName
			// 
			this.lClientName.Location = new System.Drawing.Point(4, 89);
			this.lClientName.Name = "lClientName";
			this.lClientName.Size = new System.Drawing.Size(84, 22);
			this.lClientName.Text = "Client Name:";
			// 
			// tbClientName
			// 
			this.tbClientName.Location = new System.Drawing.Point(94, 89);
			this.tbClientName.Name = "tbClientName";
			this.tbClientName.Size = new System.Drawing.Size(79, 22);
			this.tbClientName.TabIndex = 5;
			// 
			// menuClose
			// 
			this.menuClose.Text = "Close";
			this.menuClose.Click += new System.EventHandler(this.menuClose_Click);
			// 
			// AuthorizationForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.tbClientName);
			this.Controls.Add(this.lClientName);
			this.Controls.Add(this.tbPassword);
			this.Controls.Add(this.lPassword);
			this.Controls.Add(this.tbUser);
			this.Controls.Add(this.lUser);
			this.Menu = this.mainMenu1;
			this.Name = "AuthorizationForm";
			this.Text = "User";
			this.Resize += new System.EventHandler(this.AuthorizationForm_Resize);
			this.Load += new System.EventHandler(this.AuthorizationForm_Load);
			this.ResumeLayout(false);
		}
		/// <summary>
		/// Index into Options.services of the service this form edits, or -1 when none.
		/// UpdateFiledsStatus reads the list at this index, so it must stay -1 or in range.
		/// </summary>
		public int service_index = -1;
		/// <summary>
		/// Service name for the current authorize or deauthorize round. It carries the name from
		/// the first registration reply into the recursive second call, and it is cleared after
		/// deauthorizing or on error.
		/// </summary>
		string service_name = "";

		/// <summary>
		/// An out-of-range n, such as -1 or a value equal to Options.services.Count, opens a blank
		/// form with a default client name. A valid n prefills the user and client name from the
		/// stored service.
		/// </summary>
		public AuthorizationForm(int n)
		{
			InitializeComponent();
			service_index = n;
			if( service_index < 0 || service_index >= Options.services.Count )
			{
				tbClientName.Text = "My Phone";
				service_index = -1;
			} else
			{
				Service s = (Service)Options.services[service_index];
				tbUser.Text = s.User;
				tbClientName.Text = s.ClientName;
				service_name = s.Name;
			}
			UpdateFiledsStatus();
		}
		/// <summary>
		/// A service with an empty activation number is treated like no service, so the user and
		/// client name stay editable and the menu offers Authorize again.
		/// </summary>
		void UpdateFiledsStatus()
		{
			if( service_index < 0 || ((Service)Options.services[service_index]).ActivationNumber.Length == 0 )
			{
				tbUser.Enabled = true;
				tbClientName.Enabled = true;
				menuAuthorize.Text = "Authorize";
			} else
			{
				tbUser.Enabled = false;
				tbClientName.Enabled = false;
				menuAuthorize.Text = "Deauthorize";
			}
		}
		/// <summary>
		/// The menu text set by UpdateFiledsStatus decides the action. Any exception ends in the
		/// catch block, which shows the message and clears service_name. This includes a server
		/// error surfaced through Helper.processRegistrationErrorCode and a non-numeric error code
		/// failing Int32.Parse.
		/// </summary>
		void menuAuthorize_Click(object sender, System.EventArgs evnt)
		{
			HttpWebRequest req = null;
			WebResponse resp = null;

			try
			{
				Cursor.Current = Cursors.WaitCursor;

				string str_action;
				if( menuAuthorize.Text == "Authorize" )
					str_action = "universal-register";
				else 
					str_action = "unregister";


				string act_number = "";
				if( str_action == "unregister" )
				{
					// The name is refreshed from the entry at service_index. The activation number
					// is then taken from the first stored service with that name, so duplicate
					// names resolve to the earliest entry.
					if( service_index < Options.services.Count ) 
					{
						Service s = (Service)Options.services[service_index];
						service_name = s.Name;
					}

					foreach( Service s in Options.services )
					{
						if( s.Name == service_name )
						{
							act_number = s.ActivationNumber;
							break;
						}
					}
				}

				// Registering a name that is already stored is refused before the server is
				// contacted; the choice is cleared so a later register starts anew.
				if( str_action == "universal-register" && service_name.Length > 0 )
				{
					foreach( Service s in Options.services )
					{
						if( s.Name == service_name )
						{
							MessageBox.Show("Service '" + service_name + "' already registered...");
							service_name = "";
							// The cursor is reset here because returning skips the reset at the
							// end of the method.
							Cursor.Current = Cursors.Default;
							return;
						}
					}
				}

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(
					"<nd version='1.0'>" +
						"<client-info>" +
						 "<software>AlvaLin Mobile</software>" + 
						 "<version>" + Options.getVersion() + "</version>" +
						 "<client-type>Mobile</client-type>" +
						"</client-info>" +
					    "<request type='" + str_action + "' id='0'>" +
					    "</request>" +
				    "</nd>" +
					"\r\n"
					);

				XmlNode root = doc.DocumentElement;
				// ChildNodes[1] is the request element, because the literal above has client-info
				// as the only earlier child and no whitespace between elements.
				XmlNode req_node = root.ChildNodes[1];
				XmlElement nd_authentication = doc.CreateElement("authentication");
				req_node.AppendChild(nd_authentication);

				XmlElement nd_user = doc.CreateElement("user-name");
				nd_user.InnerText = tbUser.Text;
				nd_authentication.AppendChild(nd_user);

				XmlElement nd_password = doc.CreateElement("user-password");
				nd_password.InnerText = tbPassword.Text;
				nd_authentication.AppendChild(nd_password);

				XmlElement nd_client_number = doc.CreateElement("client-number");
				nd_client_number.InnerText = Options.GetClientNumber();
				nd_authentication.AppendChild(nd_client_number);

				// On registration act_number is still empty, so an empty activation-number element
				// is sent.
				XmlElement nd_activation_number = doc.CreateElement("activation-number");
				nd_activation_number.InnerText = act_number;
				nd_authentication.AppendChild(nd_activation_number);

				// service-name is sent only on the second registration pass or on deauthorize.
				// Leaving it out is what lets the server answer the first pass with a list of
				// names.
				if( service_name.Length > 0 )
				{
					XmlElement nd_service_name = doc.CreateElement("service-name");
					nd_service_name.InnerText = service_name;
					req_node.AppendChild(nd_service_name);
				}

				XmlElement client_name = doc.CreateElement("client-name");
				client_name.InnerText = tbClientName.Text;
				req_node.AppendChild(client_name);

				XmlElement resend_issues = doc.CreateElement("resend-issues");
				resend_issues.InnerText = "0";
				req_node.AppendChild(resend_issues);

				// The certificate policy is process-wide on ServicePointManager, so it is set
				// before every request this form sends.
				ServicePointManager.CertificatePolicy = new RejectServerSSLError();
				req = (HttpWebRequest)WebRequest.Create(Options.service_url);
				req.UserAgent = "AlvaLin Mobile";
				req.ContentType = "text/xml;charset=\"utf-8\"";
				req.Accept = "text/xml";
				req.Method = "POST";
				req.AllowAutoRedirect = true;
				req.AllowWriteStreamBuffering = true;
				// The XML is written to the request body before GetResponse sends it, and the
				// reply is parsed fully before the response is closed.
				Stream stm = req.GetRequestStream();
				doc.Save(stm);
				stm.Close();
				resp = req.GetResponse();
				stm = resp.GetResponseStream();
				Cursor.Current = Cursors.Default;

				XmlDocument doc_result = new XmlDocument();
				doc_result.Load(stm);
				resp.Close();

				string service_url = "";
				ArrayList names = new ArrayList();

				// Error codes may appear at the top level or inside response. Every service-name
				// is collected, while activation-number and service-url keep the last value seen.
				foreach( XmlNode rnd in doc_result.DocumentElement.ChildNodes )
				{
					switch(rnd.Name)
					{
						case "error-code":
							Helper.processRegistrationErrorCode(Int32.Parse(rnd.InnerText));
							break;
						case "response":
							foreach( XmlNode n in rnd.ChildNodes )
							{
								if( n.Name == "error-code" )
									Helper.processRegistrationErrorCode(Int32.Parse(n.InnerText));

								if( n.Name == "activation-number" )
									act_number = n.InnerText;

								if( n.Name == "service-name" )
									names.Add(n.InnerText);

								if( n.Name == "service-url" )
									service_url = n.InnerText;

							}
							break;
					}
				}
				stm.Close();

				if( str_action == "universal-register" )
				{
					if( names.Count == 0 )
					{
						throw new Exception("There is no service found. Please check your user name and password and try again.");
					}

					// On the first pass, a single name is taken directly; otherwise the user picks
					// one from SelectServiceForm. The method then calls itself to send the second
					// request with that name and returns, leaving the follow-up and field refresh
					// to the inner call. A cancelled dialog falls through to the common tail
					// below.
					if( service_name.Length == 0 )
					{
						if( names.Count == 1 )
						{
							service_name = (string)names[0];
							if( service_name.Length > 0 )
								menuAuthorize_Click(null,null);
							return;
						}
					
						SelectServiceForm u = new SelectServiceForm();
						u.services = names;
						if( u.ShowDialog() == DialogResult.OK )
						{
							service_name = u.service_name;
							if( service_name.Length > 0 )
								menuAuthorize_Click(null,null);
							return;
						}
					}
					else
					{
						if( act_number == null || act_number.Length == 0 )
						{
							throw new Exception("Sorry, the activation code recived is not valid.");
						}

						// Picks the first free display name: if 'Paper' is stored, 'Paper(1)' is
						// tried, then 'Paper(2)', and so on, stopping at the first name no stored
						// service uses.
						for( int i = 0;; ++i )
						{
							string t = service_name;
							if( i > 0 ) t = service_name + "(" + i + ")";
							bool found = false;

							foreach( Service s in Options.services )
							{
								if( s.Name == t )
								{
									found = true;
									break;
								}
							}

							if( !found )
							{
								service_name = t;
								break;
							}
						}


						Service new_service = new Service();
						new_service.Name = service_name;
						new_service.User = tbUser.Text;
						new_service.Url = service_url;
						new_service.ClientName = tbClientName.Text;
						new_service.ActivationNumber = act_number;
						Options.services.Add(new_service);
						// The new entry is last in the list, so the form now edits it and
						// UpdateFiledsStatus switches to Deauthorize.
						service_index = Options.services.Count - 1;
						MessageBox.Show("Service '" + service_name + "' authorized.");
					}
				} else
				{ 
					// Only the first service with the chosen name is removed.
					for( int i = 0; i < Options.services.Count; ++i )
					{
						if( ((Service)Options.services[i]).Name == service_name )
						{
							Options.services.RemoveAt(i);
							break;
						}
					}

					service_index = -1;
					MessageBox.Show("Service '" + service_name + "' deauthorized.");
					service_name = "";
				}
				Options.flash();
				UpdateFiledsStatus();

			} catch( Exception e )
			{
				// The response may still be open if reading or parsing failed after GetResponse.
				if( resp != null )
					resp.Close();
				MessageBox.Show("Error: " + e.Message);
				service_name = "";
			}
			Cursor.Current = Cursors.Default;
		}

		private void AuthorizationForm_Load(object sender, System.EventArgs e)
		{
		}

		private void AuthorizationForm_Resize(object sender, System.EventArgs e)
		{
			// Each text box stretches to 5 pixels from the right edge. At a client width of 176,
			// tbUser at left 56 becomes 115 wide.
			tbUser.Width = ClientSize.Width - tbUser.Left - 5;
			tbPassword.Width = ClientSize.Width - tbPassword.Left - 5;
			tbClientName.Width = ClientSize.Width - tbClientName.Left - 5;
		}

		private void menuClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}

	/// <summary>
	/// Certificate policy installed before each request by both forms. It lets a connection proceed
	/// only when certificate validation reported no problem.
	/// </summary>
	public class RejectServerSSLError : ICertificatePolicy 
	{ 
		public enum CertificateProblem : long 
		{ 
			CertEXPIRED                  = 0x800B0101, 
			CertVALIDITYPERIODNESTING    = 0x800B0102, 
			CertROLE                     = 0x800B0103, 
			CertPATHLENCONST             = 0x800B0104, 
			CertCRITICAL                 = 0x800B0105, 
			CertPURPOSE                  = 0x800B0106, 
			CertISSUERCHAINING           = 0x800B0107, 
			CertMALFORMED                = 0x800B0108, 
			CertUNTRUSTEDROOT            = 0x800B0109, 
			CertCHAINING                 = 0x800B010A, 
			CertREVOKED                  = 0x800B010C, 
			CertUNTRUSTEDTESTROOT        = 0x800B010D, 
			CertREVOCATION_FAILURE       = 0x800B010E, 
			CertCN_NO_MATCH              = 0x800B010F, 
			CertWRONG_USAGE              = 0x800B0110, 
			CertUNTRUSTEDCA              = 0x800B0112 
		} 

		#region Implementation of ICertificatePolicy 
      

		/// <summary>
		/// Returns true only when problem is zero; any nonzero problem code refuses the server
		/// certificate.
		/// </summary>
		public bool CheckValidationResult(ServicePoint sp,System.Security.Cryptography.X509Certificates.X509Certificate cert, WebRequest request, int problem) 
		{ 
			return problem == 0; 
		} 

		#endregion 
	}  // end class

}
