namespace NorlaVan
{
    partial class OptionsDownloadForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.LinkLabel linkDownloadFolder;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbMaxIssues;
        private System.Windows.Forms.TextBox tbMaxAtOnce;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.Label label3;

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
            this.linkDownloadFolder = new System.Windows.Forms.LinkLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.tbMaxIssues = new System.Windows.Forms.TextBox();
            this.tbMaxAtOnce = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            // 
            // linkDownloadFolder
            // 
            this.linkDownloadFolder.Location = new System.Drawing.Point(3, 31);
            this.linkDownloadFolder.Name = "linkDownloadFolder";
            this.linkDownloadFolder.Size = new System.Drawing.Size(170, 22);
            this.linkDownloadFolder.TabIndex = 0;
            this.linkDownloadFolder.Text = "linkLabel1";
            this.linkDownloadFolder.Click += new System.EventHandler(this.linkDownloadFolder_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 57);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(115, 22);
            this.label1.Text = "Max issues to store:";
            // 
            // tbMaxIssues
            // 
            this.tbMaxIssues.Location = new System.Drawing.Point(126, 57);
            this.tbMaxIssues.Name = "tbMaxIssues";
            this.tbMaxIssues.Size = new System.Drawing.Size(50, 22);
            this.tbMaxIssues.TabIndex = 2;
            this.tbMaxIssues.Text = "0";
            this.tbMaxIssues.TextChanged += new System.EventHandler(this.tbMaxIssues_TextChanged);
            // 
            // tbMaxAtOnce
            // 
            this.tbMaxAtOnce.Location = new System.Drawing.Point(126, 84);
            this.tbMaxAtOnce.Name = "tbMaxAtOnce";
            this.tbMaxAtOnce.Size = new System.Drawing.Size(50, 22);
            this.tbMaxAtOnce.TabIndex = 4;
            this.tbMaxAtOnce.Text = "0";
            this.tbMaxAtOnce.TextChanged += new System.EventHandler(this.tbMaxAtOnce_TextChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(4, 84);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(115, 22);
            this.label2.Text = "Max issuesat once:";
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "OK";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(4, 13);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(152, 22);
            this.label3.Text = "Download Folder:";
            // 
            // OptionsDownloadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tbMaxAtOnce);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbMaxIssues);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.linkDownloadFolder);
            this.Menu = this.mainMenu1;
            this.Name = "OptionsDownloadForm";
            this.Text = "Download";
            this.Resize += new System.EventHandler(this.OptionsDownloadForm_Resize);
            this.Load += new System.EventHandler(this.OptionsDownloadForm_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
