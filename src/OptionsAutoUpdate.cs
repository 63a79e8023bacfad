/*
 * A small form for the automatic update settings kept in static Options fields: update on start,
 * update every N minutes, and whether automatic updates may use cellular. When the form loads, its
 * Load handler copies the stored values into the controls. Each control's change handler writes
 * its value back and calls Options.flash at once, so there is no separate save step. The cellular
 * checkbox is enabled only while at least one of the two automatic modes is on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorlaVan
{
  /// <summary>
	/// Автообновление документов
	/// </summary>
	public class OptionsAutoUpdate : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
    private MainMenu mainMenu1;
    private CheckBox chUpdateOnStart;
    private CheckBox chAutoUpdate;
    private TextBox tbAutoUpdate;
    private MenuItem menuItem1;
    private Label label1;
    private CheckBox chAllowGPRS;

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
    private void InitializeComponent()
    {
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.chUpdateOnStart = new System.Windows.Forms.CheckBox();
      this.chAutoUpdate = new System.Windows.Forms.CheckBox();
      this.tbAutoUpdate = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.chAllowGPRS = new System.Windows.Forms.CheckBox();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this.SuspendLayout();
      // 
      // mainMenu1
      // 
      this.mainMenu1.MenuItems.Add(this.menuItem1);
      // 
      // chUpdateOnStart
      // 
      this.chUpdateOnStart.Location = new System.Drawing.Point(4, 4);
      this.chUpdateOnStart.Name = "chUpdateOnStart";
      this.chUpdateOnStart.Size = new System.Drawing.Size(152, 22);
      this.chUpdateOnStart.TabIndex = 0;
      this.chUpdateOnStart.Text = "Update on start";
      this.chUpdateOnStart.CheckStateChanged += new System.EventHandler(this.chUpdateOnStart_CheckStateChanged);
      // 
      // chAutoUpdate
      // 
      this.chAutoUpdate.Location = new System.Drawing.Point(4, 33);
      this.chAutoUpdate.Name = "chAutoUpdate";
      this.chAutoUpdate.Size = new System.Drawing.Size(93, 22);
      this.chAutoUpdate.TabIndex = 1;
      this.chAutoUpdate.Text = "Update every";
      this.chAutoUpdate.CheckStateChanged += new System.EventHandler(this.chAutoUpdate_CheckStateChanged);
      // 
      // tbAutoUpdate
      // 
      this.tbAutoUpdate.Location = new System.Drawing.Point(104, 33);
      this.tbAutoUpdate.Name = "tbAutoUpdate";
      this.tbAutoUpdate.Size = new System.Drawing.Size(35, 22);
      this.tbAutoUpdate.TabIndex = 2;
      this.tbAutoUpdate.TextChanged += new System.EventHandler(this.tbAutoUpdate_TextChanged);
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(146, 32);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(30, 22);
      this.label1.Text = "min";
      // 
      // chAllowGPRS
      // 
      this.chAllowGPRS.Location = new System.Drawing.Point(4, 62);
      this.chAllowGPRS.Name = "chAllowGPRS";
      this.chAllowGPRS.Size = new System.Drawing.Size(172, 22);
      this.chAllowGPRS.TabIndex = 4;
      this.chAllowGPRS.Text = "Allow auto update via cellular";
      this.chAllowGPRS.CheckStateChanged += new System.EventHandler(this.chAllowGPRS_CheckStateChanged);
      // 
      // menuItem1
      // 
      this.menuItem1.Text = "Close";
      this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
      // 
      // OptionsAutoUpdate
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.ClientSize = new System.Drawing.Size(176, 180);
      this.Controls.Add(this.chAllowGPRS);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.tbAutoUpdate);
      this.Controls.Add(this.chAutoUpdate);
      this.Controls.Add(this.chUpdateOnStart);
      this.Menu = this.mainMenu1;
      this.Name = "OptionsAutoUpdate";
      this.Text = "Auto Update";
      this.Load += new System.EventHandler(this.OptionsAutoUpdate_Load);
      this.ResumeLayout(false);

    }

		public OptionsAutoUpdate()
		{
			InitializeComponent();
		}

		private void chUpdateOnStart_CheckStateChanged(object sender, System.EventArgs e) {
      Options.update_on_start = chUpdateOnStart.Checked;
      // tbAutoUpdate.Enabled mirrors the auto-update checkbox, so this enables cellular while
      // either automatic mode is on.
      chAllowGPRS.Enabled = Options.update_on_start || tbAutoUpdate.Enabled;
      Options.flash();
    }

    private void chAutoUpdate_CheckStateChanged(object sender, System.EventArgs e) {
      Options.auto_update = chAutoUpdate.Checked;
      tbAutoUpdate.Enabled = chAutoUpdate.Checked;
      chAllowGPRS.Enabled = Options.update_on_start || tbAutoUpdate.Enabled;
      Options.flash();
    }

    /// <summary>
    /// Text that is not a number, or is below 5, is ignored without feedback. The stored interval
    /// then keeps its old value even though the box shows the typed text.
    /// </summary>
    private void tbAutoUpdate_TextChanged(object sender, System.EventArgs e) {
      try {
        int a = Int32.Parse(tbAutoUpdate.Text);
        if (a >= 5) {
          Options.auto_update_minutes = a;
          Options.flash();
        }
      } catch (Exception) { }
    }

    private void chAllowGPRS_CheckStateChanged(object sender, System.EventArgs e) {
      Options.allow_automatic_GPRS = chAllowGPRS.Checked;
      Options.flash();
    }

    private void menuItem1_Click(object sender, System.EventArgs e) {
      Close();
    }

    /// <summary>
    /// Setting the controls can fire their change handlers, which write the same values back and
    /// call Options.flash again.
    /// </summary>
    private void OptionsAutoUpdate_Load(object sender, System.EventArgs e) {
      chUpdateOnStart.Checked = Options.update_on_start;
      chAutoUpdate  .Checked = Options.auto_update;
      tbAutoUpdate.Text = Options.auto_update_minutes.ToString();
      tbAutoUpdate.Enabled = Options.auto_update;
      chAllowGPRS.Checked = Options.allow_automatic_GPRS;
      chAllowGPRS.Enabled = Options.update_on_start || tbAutoUpdate.Enabled;
    }

	}
}
