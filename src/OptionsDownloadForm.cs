/*
 * Edits three download settings kept in the static Options class: the folder, the maximum issues
 * to store and the maximum fetched at once. Load copies the current values into the controls, and
 * each change is written back and saved through Options.flash immediately, so the OK item only
 * closes the form.
 */
using System;
using System.Windows.Forms;

namespace NorlaVan
{
	/// <summary>
	/// Summary description for OptionsDownloadForm.
	/// </summary>
	public partial class OptionsDownloadForm : System.Windows.Forms.Form
	{
		public OptionsDownloadForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Opens at the current folder; only on OK are the setting, the link text and the saved
		/// options updated.
		/// </summary>
		private void linkDownloadFolder_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.SelectedPath = Options.download_folder;
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				Options.download_folder = dialog.SelectedPath;
				linkDownloadFolder.Text = Options.download_folder;
				Options.flash();
			}
		}

		private void OptionsDownloadForm_Load(object sender, System.EventArgs e)
		{
			linkDownloadFolder.Text = Options.download_folder;
			tbMaxIssues.Text = Options.max_issues_to_store.ToString();
			tbMaxAtOnce.Text = Options.max_issues_at_once.ToString();
		}

		/// <summary>
		/// Runs on every keystroke; empty, non-numeric or below-1 text is ignored and the
		/// previously stored value kept.
		/// </summary>
		private void tbMaxIssues_TextChanged(object sender, System.EventArgs e)
		{
			try 
			{
				int n = int.Parse(tbMaxIssues.Text);
				if (n >= 1)
				{
					Options.max_issues_to_store = n;
					Options.flash();
				}
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Same rule as the maximum issues box: only whole numbers of at least 1 are stored.
		/// </summary>
		private void tbMaxAtOnce_TextChanged(object sender, System.EventArgs e)
		{
			try 
			{
				int n = int.Parse(tbMaxAtOnce.Text);
				if (n >= 1)
				{
					Options.max_issues_at_once = n;
					Options.flash();
				}
			}
			catch (Exception) {}
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Stretches the link to the right edge of the form.
		/// </summary>
		private void OptionsDownloadForm_Resize(object sender, System.EventArgs e)
		{
			linkDownloadFolder.Width = ClientSize.Width - linkDownloadFolder.Left;
		}
	}
}
