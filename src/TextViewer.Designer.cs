namespace NorlaVan
{
    partial class TextViewer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.VScrollBar sbViewer;
        private System.Windows.Forms.MenuItem menuClose;
        private System.Windows.Forms.MenuItem menuSpeech;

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
            this.sbViewer = new System.Windows.Forms.VScrollBar();
            this.menuClose = new System.Windows.Forms.MenuItem();
            this.menuSpeech = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuClose);
            this.mainMenu1.MenuItems.Add(this.menuSpeech);
            // 
            // sbViewer
            // 
            this.sbViewer.Location = new System.Drawing.Point(99, 63);
            this.sbViewer.Name = "sbViewer";
            this.sbViewer.Size = new System.Drawing.Size(6, 100);
            this.sbViewer.TabIndex = 0;
            // 
            // menuClose
            // 
            this.menuClose.Text = "Close";
            this.menuClose.Click += new System.EventHandler(this.menuClose_Click);
            // 
            // menuSpeech
            // 
            this.menuSpeech.Text = "Speech";
            this.menuSpeech.Click += new System.EventHandler(this.menuSpeech_Click);
            // 
            // TextViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.sbViewer);
            this.Menu = this.mainMenu1;
            this.Name = "TextViewer";
            this.Text = "TextViewer";
            this.Resize += new System.EventHandler(this.TextViewer_Resize);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.TextViewer_Closing);
            this.Load += new System.EventHandler(this.TextViewer_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
