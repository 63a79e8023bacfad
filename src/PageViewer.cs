/*
 * Shows one issue of a MobileNewspaperFile page by page in a PageControl and builds its menus from
 * the issue's XML. The page menu groups pages into section submenus, and each entry carries the
 * page index that open_page receives. open_page loads the page images, sets page_node and rebuilds
 * the article menu for that page. Choosing an article composes its text and image crops into a
 * modal TextViewer. Arrow keys scroll the page or change pages, and Return toggles zoom.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.IO;




namespace NorlaVan
{
    /// <summary>
    /// Menu item carrying one payload object that the click handler reads back: the page menu
    /// stores a boxed page index, and the article menu stores the article's XmlNode.
    /// </summary>
    class MenuItemWithParam : MenuItem
    {
        private object param;

        public MenuItemWithParam(object p)
        {
            param = p;
        }

        public object getParam()
        {
            return param;
        }
    }

    public partial class PageViewer : Form
    {
        public ImageList il;
        MainMenu menu;

        /// <summary>
        /// Issue whose xml, page nodes, bitmaps and resources feed every view and menu in this
        /// form.
        /// </summary>
        public MobileNewspaperFile doc;

        private PageControl page;

        /// <summary>
        /// Node of the page currently shown; open_page sets it, and BuildMenuArticles and
        /// OpenArticle both require it.
        /// </summary>
        public XmlNode page_node = null;
        public XmlNode article_node = null;

        private int page_index;

        /// <summary>
        /// Index of the page opened on Load; it only takes effect if set before the form loads.
        /// </summary>
        public int start_page = 0;


        /// <summary>
        /// The PageControl receives this form when it is built, and it is added to Controls after
        /// InitializeComponent.
        /// </summary>
        public PageViewer(MobileNewspaperFile d)
        {
            page = new PageControl(this);

            doc = d;
            InitializeComponent();

            Controls.Add(page);
        }

        void PageViewer_Load(object sender, EventArgs e)
        {
            // The start page is opened first, which builds the article menu and sets the page
            // menu's caption; BuildMenu then fills the page menu's items.
            this.Text = doc.xml.DocumentElement.GetAttribute("title");
            open_page(start_page);

            BuildMenu();                   
        }

        /// <summary>
        /// Keeps the page control filling the whole client area on every resize.
        /// </summary>
        void PageViewer_Resize(object sender, EventArgs e)
        {
            page.Left = 0;
            page.Top = 0;
            page.Width = ClientSize.Width;
            page.Height = ClientSize.Height;
        }

        /// <summary>
        /// Builds the page menu as one submenu for each run of consecutive pages sharing a section
        /// value: sections A, A, B, A give three submenus, because a returning section opens a new
        /// one. Every page element needs name and section attributes.
        /// </summary>
        void BuildMenu()
        {
            XmlDocument xml = doc.xml;
            string section = "";

            MenuItem menu_section = null;

            menuPage.Enabled = true;
            menuPage.MenuItems.Clear();

            // Counts page elements in document order from 0 across all pages elements; that count
            // is the index handed to open_page on click.
            int index = 0;

            foreach( XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.Name == "pages")
                {
                    foreach (XmlNode subnode in node.ChildNodes)
                    {
                        if (subnode.Name == "page")
                        {
                            if (subnode.Attributes["section"].Value != section || menu_section == null)
                            {
                                menu_section = new MenuItem();
                                // The submenu caption is the first page's name plus its section.
                                // CR and LF become spaces, then one pass of double-space
                                // replacement runs, so name A1 with section Front\nPage gives A1
                                // Front Page, while three spaces in a row still leave two.
                                string s = subnode.Attributes["name"].Value + " " + subnode.Attributes["section"].Value;
                                s = s.Replace("\r", " ");
                                s = s.Replace("\n", " ");
                                s = s.Replace("  ", " ");

                                menu_section.Text = s;
                                section = subnode.Attributes["section"].Value;
                                menu_section.Enabled = true;
                                menuPage.MenuItems.Add(menu_section);
                            }


                            // This local menu item shadows the page field; it holds the page index
                            // for menuPage_Click.
                            MenuItemWithParam page = new MenuItemWithParam(index++);
                            page.Text = subnode.Attributes["name"].Value;

                            page.Click += new EventHandler(menuPage_Click);
                    
                            section = subnode.Attributes["section"].Value;
                            menu_section.MenuItems.Add(page);

                        }
                    }
                }
            }

            
        }


        /// <summary>
        /// Fills the article menu with every article that has at least one region on the current
        /// page, comparing page numbers as text. It needs page_node, so it runs at the end of
        /// open_page.
        /// </summary>
        void BuildMenuArticles()
        {
            XmlDocument xml = doc.xml;

            menuArticles.Enabled = true;
            menuArticles.MenuItems.Clear();


            string page_number = page_node.Attributes["number"].Value;


            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.Name == "articles")
                {
                    foreach (XmlNode article in node.ChildNodes)
                    {
                        if (article.Name == "article")
                        {
                            // added and the two breaks stop at the first matching region, so an
                            // article with several regions on this page appears only once.
                            bool added = false;

                            foreach (XmlNode child in article.ChildNodes)
                            {
                                if (child.Name == "regions")
                                {
                                    foreach (XmlNode region in child.ChildNodes)
                                    {
                                        if ( region.Name == "region" && 
                                             region.Attributes["page"].Value == page_number)
                                        {
                                            MenuItemWithParam item = new MenuItemWithParam(article);

                                            string s = article.Attributes["title"].Value;
                                            s = s.Replace("\r", " ");
                                            s = s.Replace("\n", " ");
                                            s = s.Replace("  ", " ");

                                            item.Text = s;



                                            item.Click += new EventHandler(menuArticle_Click);
                                            menuArticles.MenuItems.Add(item);


                                            added = true;
                                            break;
                                        }
                                    }
                                }

                                if (added)
                                    break;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Also wired to the top-level Page menu in the designer; that sender is a plain MenuItem,
        /// so the cast gives null and the click does nothing.
        /// </summary>
        void menuPage_Click(object sender, EventArgs e)
        {
            MenuItemWithParam item = sender as MenuItemWithParam;
            if (item != null)
            {
                 open_page((int)item.getParam());
            }
        }

        /// <summary>
        /// The top-level Article menu also raises this handler; its sender is not a
        /// MenuItemWithParam, so nothing opens.
        /// </summary>
        void menuArticle_Click(object sender, EventArgs e)
        {
            MenuItemWithParam item = sender as MenuItemWithParam;
            if (item != null)
            {
                XmlNode node = item.getParam() as XmlNode;
                OpenArticle(node);
            }
        }

        /// <summary>
        /// Composes the article's text and picture crops and shows them in a modal TextViewer,
        /// using page_node for the page rect and page number.
        /// </summary>
        private void OpenArticle(XmlNode article)
        {
            TextViewer viewer = new TextViewer();


            StringWriter sw = new StringWriter();

            sw.WriteLine("<b>"+article.Attributes["title"].Value+"</b>");
            if( article.Attributes["subtitle"].Value.Length > 0 )
                 sw.WriteLine(article.Attributes["subtitle"].Value);
            if( article.Attributes["subsection"].Value.Length > 0 )
                 sw.WriteLine(article.Attributes["subsection"].Value);
            
                sw.WriteLine(article.Attributes["byline"].Value);
            
            if( article.Attributes["dateline"].Value.Length > 0 )
                 sw.WriteLine(article.Attributes["dateline"].Value);
            if (article.Attributes["copyright"].Value.Length > 0)
                sw.WriteLine(article.Attributes["copyright"].Value);

            viewer.issue_id =  doc.getIssueId();
            viewer.article_id = "";

            // article_id ends as the guid of the first region in the last regions element, because
            // break only leaves the inner loop; it stays empty when there are no regions.
            foreach( XmlNode node in article.ChildNodes )
            {
                if( node.Name == "regions" )
                {
                    foreach( XmlNode region in node.ChildNodes )
                    {
                         if( region.Name == "region" )
                         {
                            viewer.article_id = region.Attributes["guid"].Value;
                            break;
                         }
                    }
                }
            }
            viewer.language = doc.getLanguage();


            // Body parts follow element order: annotations as bold lines with blank lines around
            // them, text as it stands, and file elements through doc.getResource.
            foreach (XmlNode node in article.ChildNodes)
            {
                if (node.Name == "annotation")
                    sw.WriteLine("\n<b>" + node.InnerText + "</b>\n");
                else if (node.Name == "text")
                    sw.WriteLine( node.InnerText );
                else if (node.Name == "file")
                    sw.WriteLine( doc.getResource(node.InnerText));
            }

            viewer.ArticleText = sw.ToString();

            // The page rect is x y width height, separated by single spaces; anything other than
            // four parts leaves r empty, and its zero width skips every image below.
            string s = page_node.Attributes["rect"].Value;
            char[] space = { ' ' };
            string[] coords = s.Split(space);
            Rectangle r = new Rectangle();


            if (coords.Length == 4)
            {
                r.X = int.Parse(coords[0]);
                r.Y = int.Parse(coords[1]);
                r.Width = int.Parse(coords[2]);
                r.Height = int.Parse(coords[3]);
            }

            string page_number = page_node.Attributes["number"].Value;

            foreach (XmlNode node in article.ChildNodes)
            {
                if (node.Name == "regions")
                {
                    foreach (XmlNode xml_region in node.ChildNodes)
                    {
                        // Only Image regions on the current page are cropped.
                        if (xml_region.Name == "region" &&
                             xml_region.Attributes["role"].Value == "Image" &&
                             xml_region.Attributes["page"].Value == page_number)
                        {
                            string q = xml_region.Attributes["rect"].Value;
                            string[] t = q.Split(space);

                            if (t.Length == 4 && r.Width > 0)
                            {
                                // Scale from page coordinates to the rendered image: an image 480
                                // wide and a page rect 1200 wide give m = 0.4, so region 300 500
                                // 600 400 maps to 120, 200, 240, 160.
                                double m = (double)this.page.image.Width / r.Width;

                                Rectangle g = new Rectangle(
                                    (int)(int.Parse(t[0]) * m),
                                    (int)(int.Parse(t[1]) * m),
                                    (int)(int.Parse(t[2]) * m),
                                    (int)(int.Parse(t[3]) * m));

                                // Crops under 16 pixels on either side are dropped.
                                if (g.Width >= 16 && g.Height >= 16)
                                {
                                    // On a form 240 wide, a crop 240 wide exceeds half the width,
                                    // so it is centred at min(220, 240) = 220; a crop 30 wide goes
                                    // right at min(110, max(30, 50)) = 50.
                                    if (g.Width > this.Width / 2)
                                         viewer.viewer.AddImage(this.page.image, Math.Min(this.Width - 20, g.Width), Align.Center, g);
                                    else
                                        viewer.viewer.AddImage(this.page.image, Math.Min(this.Width / 2 - 10, Math.Max(g.Width,50)), Align.Right, g);

                                }
                            }

                        }
                    }
                }
            }


            // Blocks until the viewer closes; the reference is then cleared and a full collection
            // is forced.
            viewer.ShowDialog();

            viewer = null;


            GC.Collect();

        }


        /// <summary>
        /// Shows page i. An out-of-range index is ignored, so Left on the first page or Right on
        /// the last does nothing. The scroll offset and article selection are reset before loading.
        /// </summary>
        void open_page(int i)
        {
            if (i >= 0 && i < doc.getNumberOfPages())
            {
                page.y_offset = 0;
                article_node = null;

                page_index = i;
                page_node = doc.getPageNode(page_index);

                string s = null;
                // The background is used only when the attribute exists and is non-empty.
                if (page_node.Attributes["background"] != null)
                {
                    s = page_node.Attributes["background"].Value;
                    if (s.Length > 0)
                    {
                        page.SetImage(doc.getBitmap(s));
                    }
                }

                if (page_node.Attributes["foreground"] != null)
                {
                    string s1 = page_node.Attributes["foreground"].Value;
                    if (s1.Length > 0)
                    {
                        // tr_color starts as White and is passed by ref to getBitmap; the value it
                        // holds afterwards goes to SetForegroundTrColor.
                        Color tr_color = Color.White;

                        Bitmap bm2 = doc.getBitmap(s1, ref tr_color);
                        // With a background, the foreground is layered over it; without one, the
                        // foreground becomes the page image.
                        if (s != null && s.Length > 0)
                        {
                            page.SetForegraundImage(bm2);
                            page.SetForegroundTrColor(tr_color);
                        }
                        else
                        {
                            page.SetImage(bm2);
                        }
                    }
                }

                // The caption is the page number, plus the name when it differs: number 3 with
                // name Sport gives 3 Sport, and number 3 with name 3 gives 3.
                string num = page_node.Attributes["number"].Value;
                string name = page_node.Attributes["name"].Value;

                menuPage.Text = num;

                if (num != name)
                    menuPage.Text += " " + name;

                // Rebuilt for each page, since the article entries depend on page_node's number.
                BuildMenuArticles();
            }
        }

        void PageViewer_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key press clears the article selection and highlighted regions and repaints,
            // even for keys not handled below; KeyPreview lets the form see keys before the page
            // control.
            article_node = null;
            page.selected_regions.Clear();
            page.Invalidate();


            switch (e.KeyCode)
            {
                case Keys.Down: 
                                page.ScrollDown();
                                break;

                case Keys.Up:
                                page.ScrollUp();
                                break;

                // Right and Left scroll in zoom mode and turn pages otherwise.
                case Keys.Right:
                                if (page.zoom_mode)
                                    page.ScrollRight();
                                else
                                    open_page(page_index + 1);
                                break;

                case Keys.Left:
                                if (page.zoom_mode)
                                    page.ScrollLeft();
                                else
                                    open_page(page_index - 1);
                                break;

                case Keys.Return:
                                // Return flips zoom mode on or off.
                                page.setZoomMode(!page.zoom_mode);
                                break;
            }
        }
    }
}
