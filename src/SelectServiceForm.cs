/*
 * Dialog for picking one name from the services list, which the caller fills before showing it.
 * Load lists the names and preselects the first; OK or Enter copies the selected text into
 * service_name and closes with DialogResult.OK, while Cancel closes with DialogResult.Cancel and
 * leaves service_name as it was.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace NorlaVan
{
	/// <summary>
	/// Summary description for SelectServiceForm.
	/// </summary>
	public partial class SelectServiceForm : System.Windows.Forms.Form
	{
		public string service_name = "";
		/// <summary>
		/// Must be filled before Load runs; each item is cast to string when listed, so a
		/// non-string entry throws.
		/// </summary>
		public ArrayList services = new ArrayList();

		public SelectServiceForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void SelectServiceForm_Load(object sender, System.EventArgs e)
		{
			// Flag that turns true once an item is selected, so only the first one is preselected.
			bool first = false;
			foreach (string service in services)
			{
				ListViewItem item = new ListViewItem(service);
				list.Items.Add(item);
				if (first == false)
				{
					item.Selected = true;
					first = true;
				}
			}
			list.Focus();
		}

		/// <summary>
		/// List fills the width and the height below its top.
		/// </summary>
		private void SelectServiceForm_Resize(object sender, System.EventArgs e)
		{
			label.Width = ClientSize.Width;
			list.Width = ClientSize.Width;
			list.Height = ClientSize.Height - list.Top;
		}

		/// <summary>
		/// With nothing selected OK does nothing and the dialog stays open.
		/// </summary>
		private void menuOK_Click(object sender, System.EventArgs e)
		{
			if (list.SelectedIndices.Count == 0)
			{
				return;
			}
			service_name = list.Items[list.SelectedIndices[0]].Text;
			DialogResult = DialogResult.OK;
			Close();
		}

		private void menuCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void list_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return && list.SelectedIndices.Count > 0)
			{
				service_name = list.Items[list.SelectedIndices[0]].Text;
				DialogResult = DialogResult.OK;
				Close();
			}
		}
	}
}
