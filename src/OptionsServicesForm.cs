using System;
using System.Windows.Forms;

namespace NorlaVan
{
	/// <summary>
	/// Lists the registered services and a last entry for a new one; the chosen entry opens
	/// AuthorizationForm, where a new entry's index is out of range and so means a new registration.
	/// </summary>
	public partial class OptionsServicesForm : System.Windows.Forms.Form
	{
		public OptionsServicesForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void OptionsServicesForm_Load(object sender, System.EventArgs e)
		{
			RefreshList();
			list.Focus();
		}

		void RefreshList()
		{
			list.Items.Clear();
			foreach (Service s in Options.services)
				list.Items.Add(new ListViewItem(s.Name));
			list.Items.Add(new ListViewItem("New service..."));
			list.Items[0].Selected = true;
		}

		void OpenSelected()
		{
			if (list.SelectedIndices.Count == 0)
				return;
			AuthorizationForm af = new AuthorizationForm(list.SelectedIndices[0]);
			af.ShowDialog();
			RefreshList();
		}

		private void OptionsServicesForm_Resize(object sender, System.EventArgs e)
		{
			list.Width = ClientSize.Width;
			list.Height = ClientSize.Height - list.Top;
		}

		private void menuSelect_Click(object sender, System.EventArgs e)
		{
			OpenSelected();
		}

		private void menuClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void list_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter opens the selection the same way as the left menu item.
			if (e.KeyCode == Keys.Return)
				OpenSelected();
		}
	}
}
