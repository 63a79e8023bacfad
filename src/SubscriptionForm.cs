/*
 * Lets the user review the titles offered by one authorized service and change which ones are
 * subscribed or have their latest issue requested. On load, RequestTheList posts a get-titles
 * request with the service's activation number, turns each newspaper node of the reply into a
 * TitleEntry, and fills the country combo box. Choosing a country rebuilds the list view from
 * titles. Activating an item edits that entry through SubscribeTitleForm. Only the in-memory
 * entries change until OK, when RequestChanges sends every pending change in one
 * change-subscription request, and need_update tells the caller whether changes were sent.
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
	public class SubscriptionForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbCountry;
		private System.Windows.Forms.ListView list;
		private System.Windows.Forms.ImageList il;
		private System.Windows.Forms.MenuItem menuOK;
		private System.Windows.Forms.MenuItem menuCancel;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SubscriptionForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuOK = new System.Windows.Forms.MenuItem();
			this.menuCancel = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.cbCountry = new System.Windows.Forms.ComboBox();
			this.list = new System.Windows.Forms.ListView();
			this.il = new System.Windows.Forms.ImageList();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuOK);
			this.mainMenu1.MenuItems.Add(this.menuCancel);
			// 
			// menuOK
			// 
			this.menuOK.Text = "OK";
			this.menuOK.Click += new System.EventHandler(this.menuOK_Click);
			// 
			// menuCancel
			// 
			this.menuCancel.Text = "Cancel";
			this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(4, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(51, 22);
			this.label1.Text = "Country:";
			// 
			// cbCountry
			// 
			this.cbCountry.Location = new System.Drawing.Point(62, 4);
			this.cbCountry.Name = "cbCountry";
			this.cbCountry.Size = new System.Drawing.Size(102, 22);
			this.cbCountry.TabIndex = 1;
			this.cbCountry.SelectedIndexChanged += new System.EventHandler(this.cbCountry_SelectedIndexChanged);
			// 
			// list
			// 
			this.list.Location = new System.Drawing.Point(0, 39);
			this.list.Name = "list";
			this.list.Size = new System.Drawing.Size(173, 89);
			this.list.SmallImageList = this.il;
			this.list.TabIndex = 2;
			this.list.View = System.Windows.Forms.View.List;
			this.list.ItemActivate += new System.EventHandler(this.list_ItemActivate);
			this.list.KeyDown += new System.Windows.Forms.KeyEventHandler(this.list_KeyDown);
			// 
			// il
			// 
			this.il.Images.Clear();
			this.il.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			// 
			// SubscriptionForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.list);
			this.Controls.Add(this.cbCountry);
			this.Controls.Add(this.label1);
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "SubscriptionForm";
			this.Text = "Subscription";
			this.Resize += new System.EventHandler(this.SubscriptionForm_Resize);
			this.Load += new System.EventHandler(this.SubscriptionForm_Load);
			this.ResumeLayout(false);
		}
		/// <summary>
		/// Stored service whose activation number authenticates both requests. It is set in the
		/// constructor before Load uses it.
		/// </summary>
		Service service;
		/// <summary>
		/// Read by the caller after the form closes; it is true once changes have been sent
		/// successfully.
		/// </summary>
		public bool need_update;
		/// <summary>
		/// All TitleEntry objects from the last get-titles reply, across every country. The list
		/// view shows only a filtered subset, so pending edits survive a change of country.
		/// </summary>
		ArrayList titles = new ArrayList();

		public SubscriptionForm(Service s)
		{
			service = s;
			InitializeComponent();
		}

		/// <summary>
		/// Pins the combo box to the top and lets the list fill the rest. With a 176 by 180 client
		/// area and a combo height of 22, the list starts at 23 and is 157 high.
		/// </summary>
		private void SubscriptionForm_Resize(object sender, System.EventArgs e)
		{
			cbCountry.Top = 0;
			cbCountry.Width = ClientSize.Width - cbCountry.Left;

			list.Left = 0;
			list.Top = cbCountry.Height+1;
			list.Width = ClientSize.Width;
			list.Height = ClientSize.Height - list.Top;
		}

		private void SubscriptionForm_Load(object sender, System.EventArgs e)
		{
			Text = service.Name;
			RequestTheList();
		}

		void RequestTheList()
		{
			HttpWebRequest req = null;
			WebResponse resp = null;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(
					"<nd version='1.0'>" +
						"<client-info>" +
						 "<software>AlvaLin Mobile</software>" + 
						 "<version>" + Options.getVersion() + "</version>" +
						 "<client-type>Mobile</client-type>" +
						"</client-info>" +
					    "<request type='get-titles' id='0'>" +
						 "<subscribed-only>0</subscribed-only>" +
						"</request>" +
				    "</nd>" +
					"\r\n"
					);

				XmlNode root = doc.DocumentElement;
				// As in the authorization request, ChildNodes[1] is the request element because
				// client-info is the only child before it.
				XmlNode req_node = root.ChildNodes[1];
				XmlElement nd_authentication = doc.CreateElement("authentication");
				req_node.AppendChild(nd_authentication);

				XmlElement nd_client_number = doc.CreateElement("client-number");
				nd_client_number.InnerText = Options.GetClientNumber();
				nd_authentication.AppendChild(nd_client_number);

				XmlElement nd_activation_number = doc.CreateElement("activation-number");
				nd_activation_number.InnerText = service.ActivationNumber;
				nd_authentication.AppendChild(nd_activation_number);

				ServicePointManager.CertificatePolicy = new RejectServerSSLError();
				req = (HttpWebRequest)WebRequest.Create(Options.service_url);
				req.UserAgent = "AlvaLin Mobile";
				req.ContentType = "text/xml;charset=\"utf-8\"";
				req.Accept = "text/xml";
				req.Method = "POST";
				req.AllowAutoRedirect = true;
				req.AllowWriteStreamBuffering = true;
				Stream stm = req.GetRequestStream();
				doc.Save(stm);
				stm.Close();
				resp = req.GetResponse();
				stm = resp.GetResponseStream();

				XmlDocument doc_result = new XmlDocument();
				doc_result.Load(stm);
				resp.Close();

				titles.Clear();
				ArrayList countries = new ArrayList();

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
								switch(n.Name)
								{
									case "error-code":
										Helper.processRegistrationErrorCode(Int32.Parse(n.InnerText));
										break;
									case "newspaper":
										TitleEntry t = new TitleEntry();
										// subscribed_original keeps the server's state so later
										// edits can be compared against it. A missing attribute
										// throws, which ends in the catch block and closes the
										// form.
										t.subscribed = t.subscribed_original = n.Attributes["subscribed"].Value == "1";
										t.CID = n.Attributes["cid"].Value;
										t.title = n.Attributes["title"].Value;
										t.country = n.Attributes["country"].Value;
										t.ordered = false;
										titles.Add(t);
										if( !countries.Contains(t.country) )
											countries.Add(t.country);
										break;
								}
							}
							break;
					}
				}
				stm.Close();

				// titles is sorted by TitleEntry's own comparison and countries alphabetically, so
				// the combo box lists each distinct country once, in order.
				titles.Sort();
				countries.Sort();

				cbCountry.Items.Clear();
				foreach( string n in countries )
					cbCountry.Items.Add(n);

				// Setting SelectedIndex raises SelectedIndexChanged, which builds the list. When
				// the saved country is not in the reply, nothing is selected and the list stays
				// empty until the user picks a country.
				if( Options.my_country != null && Options.my_country.Length > 0 )
				{
					for( int i = 0; i < countries.Count; ++i )
					{
						if( countries[i].Equals(Options.my_country) )
						{
							cbCountry.SelectedIndex = i;
							break;
						}
					}
					list.Focus();
				} else
				{
					if( countries.Count > 0 )
						cbCountry.SelectedIndex = 0;
					cbCountry.Focus();
				}
				cbCountry.Focus();
			} catch( Exception e )
			{
				// Any failure while loading the list shows the error and closes the form, since
				// there is nothing to edit.
				Cursor.Current = Cursors.Default;
				if( resp != null )
					resp.Close();
				MessageBox.Show("Error: " + e.Message);
				Close();
			}
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Returns true only when the request and its reply succeed. On false, every pending edit
		/// stays in titles, so OK can be tried again.
		/// </summary>
		bool RequestChanges()
		{
			HttpWebRequest req = null;
			WebResponse resp = null;
			int new_subscribed = 0;
			int new_unsubscribed = 0;
			int new_latest = 0;

			Cursor.Current = Cursors.WaitCursor;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(
					"<nd version='1.0'>" +
						"<client-info>" +
						 "<software>AlvaLin Mobile</software>" + 
						 "<version>" + Options.getVersion() + "</version>" +
						 "<client-type>Mobile</client-type>" +
						"</client-info>" +
					    "<request type='change-subscription' id='0'/>" +
				    "</nd>" +
					"\r\n"
					);

				XmlNode root = doc.DocumentElement;
				XmlNode req_node = root.ChildNodes[1];
				XmlElement nd_authentication = doc.CreateElement("authentication");
				req_node.AppendChild(nd_authentication);

				XmlElement nd_client_number = doc.CreateElement("client-number");
				nd_client_number.InnerText = Options.GetClientNumber();
				nd_authentication.AppendChild(nd_client_number);
				// The same variable is reused for the activation-number element and later for each
				// newspaper element.
				nd_client_number = doc.CreateElement("activation-number");
				nd_client_number.InnerText = service.ActivationNumber;
				nd_authentication.AppendChild(nd_client_number);

				foreach( TitleEntry t in titles )
				{
					// Only changed titles are sent. action appears only when the subscribed flag
					// differs from the server's, and send-latest-issue is added to every sent
					// title. For example, a title newly subscribed without ordering gets action
					// subscribe and send-latest-issue 0.
					if( t.subscribed != t.subscribed_original || t.ordered )
					{
						nd_client_number = doc.CreateElement("newspaper");
						XmlAttribute attr = doc.CreateAttribute("cid");
						attr.Value = t.CID;
						nd_client_number.Attributes.Append(attr);

						if( t.subscribed != t.subscribed_original )
						{
							attr = doc.CreateAttribute("action");
							attr.Value = t.subscribed?"subscribe":"unsubscribe";
							nd_client_number.Attributes.Append(attr);

							if( t.subscribed )
								new_subscribed++;
							else
								new_unsubscribed++;
						}

						if( t.ordered || t.subscribed != t.subscribed_original )
						{
							attr = doc.CreateAttribute("send-latest-issue");
							attr.Value = t.ordered?"1":"0";
							nd_client_number.Attributes.Append(attr);
							req_node.AppendChild(nd_client_number);
							if( t.ordered )
								new_latest++;
						}
					}
				}

				ServicePointManager.CertificatePolicy = new RejectServerSSLError();
				req = (HttpWebRequest)WebRequest.Create(Options.service_url);
				req.UserAgent = "AlvaLin Mobile";
				req.ContentType = "text/xml;charset=\"utf-8\"";
				req.Accept = "text/xml";
				req.Method = "POST";
				req.AllowAutoRedirect = true;
				req.AllowWriteStreamBuffering = true;
				Stream stm = req.GetRequestStream();
				doc.Save(stm);
				stm.Close();
				resp = req.GetResponse();
				stm = resp.GetResponseStream();

				XmlDocument doc_result = new XmlDocument();
				doc_result.Load(stm);
				resp.Close();

				// The reply is checked only for error codes; nothing in it updates the titles.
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
								switch(n.Name)
								{
									case "error-code":
										Helper.processRegistrationErrorCode(Int32.Parse(n.InnerText));
										break;
								}
							}
							break;
					}
				}
				stm.Close();


				// After a successful reply, the local state becomes the new baseline, so the same
				// changes are not sent twice.
				foreach( TitleEntry t in titles )
				{
					t.subscribed_original = t.subscribed;
					t.ordered = false;
					t.update();
				}

				// For two subscriptions and one cancellation, the message reads '2 new titles
				// subscribed.' then '1 subscription canceled.'. Every sent title counts in at
				// least one total, so the message is not empty here.
				string m = "";
				if( new_subscribed > 0 )
				{
					m += new_subscribed + " new title" + (new_subscribed>1?"s":"") + " subscribed.\n\r";
				}

				if( new_unsubscribed > 0 )
				{
					m += new_unsubscribed + " subscription" + (new_unsubscribed>1?"s":"") + " canceled.\n\r";
				}

				if( new_latest > 0 )
				{
					m += new_latest + " latest issues requested.\n\r";
				}
				need_update = new_latest>0;
				Cursor.Current = Cursors.Default;
				MessageBox.Show(m);

			} catch( Exception e )
			{
				Cursor.Current = Cursors.Default;
				if( resp != null )
					resp.Close();
				MessageBox.Show("Error: " + e.Message);
				return false;
			}
			Cursor.Current = Cursors.Default;
			return true;
		}

		/// <summary>
		/// Rebuilds the list first, then remembers the country in Options.my_country so the next
		/// opening reselects it.
		/// </summary>
		private void cbCountry_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			BuildCheckedList();
			Options.my_country = cbCountry.Text;
		}

		void BuildCheckedList()
		{
			list.Items.Clear();
			string my_country = cbCountry.Text;

			foreach( TitleEntry t in titles )
			{
				// An empty country text shows all titles. Titles hidden by the filter lose their
				// list item reference, and the first item added is selected.
				if( my_country.Length > 0 && my_country != t.country )
				{
					t.li = null;
					continue;
				}

				t.li = new System.Windows.Forms.ListViewItem();
				t.li.Text = t.title;
				t.li.Tag = t;
				list.Items.Add(t.li);
				if( list.Items.Count == 1 )
					t.li.Selected = true;
				t.update();
			}
		}

		/// <summary>
		/// Up on the first item or Down on the last item moves focus back to the country combo box,
		/// so keyboard navigation cycles between the two controls.
		/// </summary>
		private void list_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if( e.KeyCode == Keys.Up && list.SelectedIndices.Count == 1 && list.SelectedIndices[0] == 0 )
				cbCountry.Focus();
			if( e.KeyCode == Keys.Down && list.SelectedIndices.Count == 1 && list.SelectedIndices[0] == list.Items.Count-1 )
				cbCountry.Focus();
		}

		/// <summary>
		/// The dialog starts from the entry's current values and writes back only on OK. update()
		/// runs either way, so the item reflects the entry.
		/// </summary>
		private void list_ItemActivate(object sender, System.EventArgs e)
		{
			if( list.SelectedIndices.Count == 1 )
			{
				ListViewItem li = list.Items[list.SelectedIndices[0]];
				TitleEntry t = (TitleEntry)li.Tag;

				SubscribeTitleForm w = new SubscribeTitleForm();
				w.lTitle.Text = t.title;
				w.cbLatest.Checked = t.ordered;
				w.cbAutomatic.Checked = t.subscribed;
				if( w.ShowDialog() == DialogResult.OK )
				{
					t.ordered = w.cbLatest.Checked;
					t.subscribed = w.cbAutomatic.Checked;
				}
				t.update();
			}
		}

		private void menuOK_Click(object sender, System.EventArgs e)
		{
			// The server is contacted only when at least one title has a pending change. After a
			// failed request the form stays open with the edits pending.
			int num_changed = 0;
			foreach( TitleEntry t in titles )
			{
				if( t.subscribed != t.subscribed_original || t.ordered )
					num_changed++;
			}
			if( num_changed > 0 )
			{
				if( !RequestChanges() )
					return;
				need_update = true;
			}
			Close();
		}

		private void menuCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
