namespace NorlaVan
{
    partial class PageViewer
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuPage;
        private System.Windows.Forms.MenuItem menuArticles;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PageViewer));
            this.il = new System.Windows.Forms.ImageList();
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuPage = new System.Windows.Forms.MenuItem();
            this.menuArticles = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // il
            // 
            this.il.ImageSize = new System.Drawing.Size(30, 30);
            this.il.Images.Clear();
            this.il.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuPage);
            this.mainMenu.MenuItems.Add(this.menuArticles);
            // 
            // menuPage
            // 
            this.menuPage.Text = "Page";
            this.menuPage.Click += new System.EventHandler(this.menuPage_Click);
            // 
            // menuArticles
            // 
            this.menuArticles.Text = "Article";
            this.menuArticles.Click += new System.EventHandler(this.menuArticle_Click);
            // 
            // PageViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.Name = "PageViewer";
            this.Text = "PageView";
            this.Resize += new System.EventHandler(this.PageViewer_Resize);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PageViewer_KeyDown);
            this.Load += new System.EventHandler(this.PageViewer_Load);
            this.ResumeLayout(false);
        }
    }
}
