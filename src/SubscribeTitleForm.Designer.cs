namespace NorlaVan
{
    partial class SubscribeTitleForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        public System.Windows.Forms.Label lTitle;
        public System.Windows.Forms.CheckBox cbAutomatic;
        public System.Windows.Forms.CheckBox cbLatest;
        private System.Windows.Forms.MenuItem menuOK;
        private System.Windows.Forms.MenuItem menuCancel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.lTitle = new System.Windows.Forms.Label();
            this.cbAutomatic = new System.Windows.Forms.CheckBox();
            this.cbLatest = new System.Windows.Forms.CheckBox();
            this.menuOK = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuOK);
            this.mainMenu1.MenuItems.Add(this.menuCancel);
            // 
            // lTitle
            // 
            this.lTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.lTitle.Location = new System.Drawing.Point(0, 0);
            this.lTitle.Name = "lTitle";
            this.lTitle.Size = new System.Drawing.Size(176, 47);
            this.lTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // cbAutomatic
            // 
            this.cbAutomatic.Location = new System.Drawing.Point(34, 56);
            this.cbAutomatic.Name = "cbAutomatic";
            this.cbAutomatic.Size = new System.Drawing.Size(120, 22);
            this.cbAutomatic.TabIndex = 1;
            this.cbAutomatic.Text = "Automatic Delivery";
            // 
            // cbLatest
            // 
            this.cbLatest.Location = new System.Drawing.Point(34, 84);
            this.cbLatest.Name = "cbLatest";
            this.cbLatest.Size = new System.Drawing.Size(120, 22);
            this.cbLatest.TabIndex = 2;
            this.cbLatest.Text = "Send Last Issue";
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
            // SubscribeTitleForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.cbLatest);
            this.Controls.Add(this.cbAutomatic);
            this.Controls.Add(this.lTitle);
            this.Menu = this.mainMenu1;
            this.Name = "SubscribeTitleForm";
            this.Text = "Subscription";
            this.Resize += new System.EventHandler(this.SubscribeTitleForm_Resize);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
