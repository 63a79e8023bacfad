namespace NorlaVan
{
    partial class SelectServiceForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.ListView list;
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
            this.label = new System.Windows.Forms.Label();
            this.list = new System.Windows.Forms.ListView();
            this.menuOK = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuOK);
            this.mainMenu1.MenuItems.Add(this.menuCancel);
            // 
            // label
            // 
            this.label.Location = new System.Drawing.Point(0, 0);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(169, 43);
            this.label.Text = "Please, select service you want to authorize.";
            this.label.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // list
            // 
            this.list.FullRowSelect = true;
            this.list.Location = new System.Drawing.Point(0, 50);
            this.list.Name = "list";
            this.list.Size = new System.Drawing.Size(162, 106);
            this.list.TabIndex = 1;
            this.list.View = System.Windows.Forms.View.List;
            this.list.KeyDown += new System.Windows.Forms.KeyEventHandler(this.list_KeyDown);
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
            // SelectServiceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.list);
            this.Controls.Add(this.label);
            this.Menu = this.mainMenu1;
            this.Name = "SelectServiceForm";
            this.Text = "Authorization";
            this.Resize += new System.EventHandler(this.SelectServiceForm_Resize);
            this.Load += new System.EventHandler(this.SelectServiceForm_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
