/*
 * Dialog whose public title label and two check boxes the caller sets and reads; OK and Cancel
 * only set DialogResult and close.
 */
using System;
using System.Windows.Forms;

namespace NorlaVan
{
	/// <summary>
	/// Summary description for SubscribeTitleForm.
	/// </summary>
	public partial class SubscribeTitleForm : System.Windows.Forms.Form
	{
		public SubscribeTitleForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Centres the first box and aligns the second under it: width 176 and box 120 give left
		/// 28.
		/// </summary>
		private void SubscribeTitleForm_Resize(object sender, System.EventArgs e)
		{
			cbAutomatic.Left = (ClientSize.Width - cbAutomatic.Width) / 2;
			cbLatest.Left = cbAutomatic.Left;
		}

		private void menuOK_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void menuCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}
	}
}
