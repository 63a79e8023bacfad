/*
 * Lays out and draws a lightly marked-up text, with bold, links, horizontal rules and line breaks,
 * beside images that are stacked down the control and that the text flows around. set_text stores
 * the text and starts a worker thread (run), which splits it into entry tokens in the shared words
 * list. When it finishes, the thread invokes RefreshDelegate on the UI thread, and refreshLayout
 * then gives each word a position, records link rectangles and sizes the scroll bar. OnPaint draws
 * the images and placed words, shifted by the scroll offset, into an off-screen bitmap and copies
 * that to the screen. Clicking a link rectangle calls onAncor with the link's index.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace NorlaVan {
  /// <summary>
  /// One token of the text. Markup tokens carry a leading "\x00" so they can never equal a plain
  /// word. x and y are content coordinates set by layout and stay -1 until then.
  /// </summary>
  class entry {
    public string word;
    public short  x, y;
  }

  /// <summary>
  /// The data handed from StartParsing to the worker thread. me is the control whose words list,
  /// lock and RefreshDelegate the thread uses.
  /// </summary>
  public class parameters {
    public ArrayList words;
    public string text;
    public int width;
    public ViewerControl me;
  }
  /// <summary>
  /// src_rect is the part of the bitmap to draw. rect is where it goes, in content coordinates
  /// before the scroll offset is taken off.
  /// </summary>
  class image_entry {
    public Align alignment;
    public Image bitmap;
    public Rectangle src_rect = new Rectangle(0,0,0,0);
    public Rectangle rect = new Rectangle(0,0,0,0);
  }
	/// <summary>
	/// Shows an article's text, with its links, rules and images, scrolled by the given scroll bar.
	/// </summary>
	public class ViewerControl : System.Windows.Forms.Control {
    /// <summary>
    /// Static, so every ViewerControl shares one instance. Constructing or parsing in a control
    /// points p.me at that control.
    /// </summary>
    public static parameters p = new parameters();
    /// <summary>
    /// Each match is one of the known tags, a newline, a run of characters that are not whitespace
    /// or '&lt;', or a lone '&lt;'. Spaces, tabs and carriage returns are dropped. An unknown tag
    /// such as "&lt;i&gt;" becomes "&lt;" followed by the word "i&gt;".
    /// </summary>
    static Regex r = new Regex("(<b>|</b>|<a>|</a>|<hr>|\\n|[^ \\t\\r\\n<]+|<)", RegexOptions.Compiled);
    public delegate void AncorEvent(int i);
    /// <summary>
    /// Called with the index of the clicked link, counting links in the order their closing tags
    /// appear in the text.
    /// </summary>
    public AncorEvent onAncor;
    public EventHandler RefreshDelegate;

    public int MARGIN     = 2;
    /// <summary>
    /// Extra indent given to the first word after the start of the text, a newline or a rule. Words
    /// that wrap onto a new line start at the margin without it.
    /// </summary>
    public int READ_LINE  = 10;

    ArrayList words    = new ArrayList();
    ArrayList images   = new ArrayList();
    ArrayList ancors   = new ArrayList();

    /// <summary>
    /// Content height from the last layout, used as the scroll bar maximum.
    /// </summary>
    int view_height    = 0;
    int last_offset    = -1 ;
    /// <summary>
    /// Measured from "H" in the current font by both layout and paint. Click tests also use it to
    /// tell single-line links from multi-line ones.
    /// </summary>
    int line_height    = 10 ;
    public System.Windows.Forms.VScrollBar ScrollBar;
    int  offset        = 0  ;
    Thread thread ;
    Bitmap offScreen;
    /// <summary>
    /// Set false before the worker starts and true when it has finished tokenizing. set_text waits
    /// on it.
    /// </summary>
    bool thread_is_done = true;
    bool request_to_stop = false;


    /// <summary>
    /// The scroll bar belongs to the caller. Its ValueChanged event drives offset. The font is
    /// rebuilt as Regular so that plain words never inherit a bold or other style from the base
    /// font.
    /// </summary>
    public ViewerControl(System.Windows.Forms.VScrollBar sb) {
      p.me = this;
      ScrollBar = sb;
      Resize                  += new EventHandler(onResize);
      ScrollBar.ValueChanged  += new EventHandler(sbValueChanged);
      KeyDown                 += new System.Windows.Forms.KeyEventHandler(onKeyDown);
      MouseDown               += new System.Windows.Forms.MouseEventHandler(onMouseDown);
      RefreshDelegate         = new EventHandler(RefreshCallProc);
      Font = new Font(Font.Name, Font.Size, FontStyle.Regular);
    }
    /// <summary>
    /// Busy-waits for any running tokenizer, so two threads never fill the list at once. It then
    /// clears the words and tokenizes again. Images and links are left alone here; clear() resets
    /// them.
    /// </summary>
    public void set_text(string s) {
      if (!thread_is_done) {
        while (!thread_is_done) {
          Thread.Sleep(10);
        }
      }
      Text = s;
      words.Clear();
      StartParsing();
    }
    /// <summary>
    /// Empties everything but does not lay out or repaint.
    /// </summary>
    public void clear() {
      words.Clear();
      images.Clear();
      ancors.Clear();
      Text = "";
    }
    /// <summary>
    /// The height is scaled to keep the region's aspect ratio: a 200x100 region shown 50 wide gets
    /// height 100*50/200 = 25. A null image or one of zero width is ignored. The position is
    /// assigned later, by refreshLayout.
    /// </summary>
    public void AddImage (Image b, int width, Align a, Rectangle rect) {
      if (b != null && b.Width > 0) {
        image_entry ie = new image_entry();
        ie.alignment = a;
        ie.bitmap = b;
        ie.src_rect = rect;
        ie.rect = new Rectangle(0,0, width, rect.Height * width / rect.Width);
        images.Add(ie);
      }
    }
    /// <summary>
    /// Uses the whole bitmap. b is read before any null check, so it must not be null.
    /// </summary>
    public void AddImage (Image b, int width , Align a) {
      AddImage(b, width, a, new Rectangle(0,0,b.Width,b.Height));
    }
    /// <summary>
    /// Target of the worker's Invoke, so that layout runs on the UI thread.
    /// </summary>
    private void RefreshCallProc(object sender, EventArgs e) {
      refreshLayout();
    }

    /// <summary>
    /// The click is turned into content coordinates by adding offset. For a link spread over
    /// several lines, r starts where the link began, r.X + r.Width is the x where it ended, and
    /// r.Height covers every line between. Example with line_height 20 and a link from (100,20)
    /// ending at x 40 on y 40: r is X 100, Y 20, W -60, H 40. A click at (150,25) hits the first
    /// line, a click at (30,50) hits the last line.
    /// </summary>
    private void onMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
      int x = e.X;
      int y = e.Y + offset;

      int i;
      bool f = false;
      for (i = 0; i < ancors.Count; i++) {
        Rectangle r = (Rectangle)ancors[i];

        // регион не выходит на нескольких строках
        if ( r.Height <= line_height) {
          if ( x < r.X || x > r.X + r.Width || y < r.Y || y > r.Y + r.Height)
            continue;
          f = true;
          break;
        }
        // регион выходит на нескольких строках
        if ( x >= r.X && y >= r.Y && y <= r.Y + line_height)
        {
          f = true;
          break;
        }
        if (x <= r.X + r.Width && y >= r.Y + r.Height - line_height && y <= r.Y + r.Height) {
          f = true;
          break;
        }
        if (y >= r.Y + line_height && y <= r.Y + r.Height - line_height) {
          f = true;
          break;
        }
      }
      if (f && onAncor != null) {
        onAncor(i);
      }
    }
    /// <summary>
    /// Copies the current Text, word list and Width into the shared p before the thread reads them.
    /// </summary>
    public void StartParsing() {
      p.words      = words;
      p.text       = Text;
      p.width      = Width;
      p.me         = this;
      // Marked busy before the thread starts, so a set_text right after this waits for it.
      thread_is_done = false;
      thread       = new Thread(new ThreadStart(run));
      thread.Start();
    }
    /// <summary>
    /// Images are stacked from y 45 in the order they were added, each below the previous plus
    /// MARGIN. For example, heights 100 and 50 give tops 45 and 147. Words are then walked in
    /// order: tags switch fonts and record links, rules and newlines start new lines, and each word
    /// is placed at the current x or wrapped. On every new line, pos_x and size_x are recomputed
    /// from the images whose vertical span overlaps that line. Words are placed between them.
    /// </summary>
    public void refreshLayout() {
      if (words.Count == 0 && images.Count == 0) {
        return;
      }
      int margin      = MARGIN;
      int read_line   = READ_LINE; 

      int x           = 0;
      int y           = margin;

      // positioning all images for this text
      int IMG_MARGIN = 45;
      foreach(image_entry ie in images) {
        if (ie.bitmap.Width <= 0)
          continue;

        switch(ie.alignment) {
        case Align.Right:
          // Right-aligned images keep two margins from the right edge.
          ie.rect.X = Width - ie.rect.Width  - margin - margin;
          break;
        case Align.Left:
          ie.rect.X = margin;
          break;
        case Align.Center:
          ie.rect.X = (Width - ie.rect.Width ) / 2;
          break;
        }
        ie.rect.Y = IMG_MARGIN;
        IMG_MARGIN += ie.rect.Height + margin;
      }

      // The bold and underlined fonts are created on every layout and disposed at its end.
      Font fb     = new Font(Font.Name, Font.Size, FontStyle.Bold);
      Font fu     = new Font(Font.Name, Font.Size, FontStyle.Bold|FontStyle.Underline);
      Font cf     = Font;

      // OnPaint takes the same lock, so it never reads positions halfway through a layout.
      lock(this) {
      x = margin + read_line;
      y = margin;

      Graphics g = CreateGraphics();
      int space_width = (int)g.MeasureString(" ", cf).Width;

      this.line_height = (int)g.MeasureString("H", cf).Height;

      int ax      = 0;
      int ay      = y;
      int pos_x   = 0;
      int size_x  = Width;

      // Bounds for the first line. A Left image raises the left edge, a Right image lowers the
      // right limit, and a Center image sets both to 0 so that no word fits beside it.
      foreach(image_entry ie in images) {
          if ((ie.rect.Y + ie.rect.Height + margin >= y) && (ie.rect.Y <= y + line_height + margin)) {
                switch (ie.alignment) {
                case Align.Left:
                    pos_x = ie.rect.X + ie.rect.Width;
                    break;
                case Align.Right:
                    size_x = ie.rect.X;
                    break;
                case Align.Center:
                    pos_x = size_x = 0;
                    break;
                }
            }
        }

        Rectangle r = new Rectangle();
      ancors.Clear();

      // The worker takes this same lock for each token it adds, so the list does not change during
      // the walk.
      lock(p.me) {
        foreach(entry item in words) {
          if (item.word.StartsWith("\x00", StringComparison.Ordinal)) {
            switch(item.word) {
            case "\x00<b>":
              cf = fb;
              break;
            case "\x00</b>":
              cf = Font;
              break;
            // Rectangle is a value type, so the single r can be reused: ancors.Add below stores a
            // copy of it.
            case "\x00<a>":
              r.X = x;
              r.Y = y;
              cf = fu;
              break;
            case "\x00</a>":
              cf = Font;
              r.Width  = x - r.X;
              // Spans from the line where the link started to the line where it ended. A one-line
              // link gets exactly line_height.
              r.Height = y - r.Y + line_height;
              ancors.Add(r);
              break;
            // The rule takes two lines. Its y is stored half a line into the second, and the text
            // after it starts a new line with the indent.
            case "\x00<hr>":
              y += line_height;
              item.x = (short)x;
              item.y = (short)(y + line_height/2);
              y += line_height;
              pos_x = 0;
              size_x = Width;

              foreach (image_entry ie in images) {
                if ((ie.rect.Y + ie.rect.Height + margin >= y) &&
                  (ie.rect.Y <= y + line_height + margin)) {
                  switch (ie.alignment) {
                  case Align.Left:
                    pos_x = ie.rect.X + ie.rect.Width;
                    break;
                  case Align.Right:
                    size_x = ie.rect.X;
                    break;
                  case Align.Center:
                    pos_x = size_x = 0;
                    break;
                  }
                }
              }

              x = pos_x + margin + read_line;
              break;
            }
          } else if (item.word == "\r" || item.word == "\n") {
            y += line_height;
            pos_x = 0;
            size_x = Width;
            foreach (image_entry ie in images) {
              if ((ie.rect.Y + ie.rect.Height+margin >= y) &&
                (ie.rect.Y <= y + line_height + margin)) {
                switch (ie.alignment) {
                case Align.Left:
                  pos_x = ie.rect.X + ie.rect.Width;
                  break;
                case Align.Right:
                  size_x = ie.rect.X;
                  break;
                case Align.Center:
                  pos_x = size_x = 0;
                  break;
                }
              }
            }

            x = pos_x + margin + read_line;
          } else {
            // A word that fits before size_x - margin is placed at x, and x moves on by its width
            // plus a space. Otherwise the loop goes down a line at a time. doit turns false when
            // any image overlaps the line, and the loop repeats only while the word still
            // overflows beside images. So a line without images ends it even when the word is
            // wider than the control. For example, with Width 240 and margin 2, a 60-wide word at
            // x 200 needs 260, which is more than 238, so it wraps.
            bool doit = true;
            SizeF s = g.MeasureString(item.word, cf);
            if (x + s.Width <= size_x - margin) {
              item.x = (short)x;
              item.y = (short)y;
              x += (int)(s.Width + space_width);
            } else {
              do {
                doit = true;
                   y += line_height;

                   pos_x = 0;
                   size_x = Width;
                   foreach(image_entry ie in images) {
                       if((ie.rect.Y + ie.rect.Height + margin >= y) && 
                           (ie.rect.Y <= y + line_height  + margin)) {
                           doit = false;
                            switch (ie.alignment) {
                            case Align.Left:
                                // Unlike the other bound checks, wrapping combines several
                                // overlapping images with Max and Min instead of keeping only the
                                // last one.
                                pos_x = Math.Max(pos_x, ie.rect.X + ie.rect.Width);
                                break;
                            case Align.Right:
                               size_x = Math.Min(size_x, ie.rect.X);
                               break;
                            case Align.Center:
                               pos_x = size_x = 0;
                                break;
                            }
                        }
                    }
                    item.x = (short)(pos_x + margin);
                    item.y = (short)y;
                    x = item.x + (int)(s.Width + space_width);
              } while (item.x + (int)s.Width > size_x - margin && !doit);
            }
          }
        }
      
        g.Dispose();
        fb.Dispose();
        fu.Dispose();
        // Two extra line heights below the last line give room after the end of the text.
        view_height = y + line_height*2;

        if (ScrollBar != null) {
          ScrollBar.Minimum   = 0;
          ScrollBar.Maximum   = Math.Max(0,view_height);
          // A page step keeps one line of the previous screen in view.
          ScrollBar.LargeChange = Height - line_height;
        }
        last_offset = -1;
      }
      }
      // Repaint happens outside both locks.
      Refresh();
    }
    /// <summary>
    /// Tokenizes only when the list is empty, which set_text ensures, and works from p rather than
    /// this instance's fields. The final Invoke blocks until the layout on the UI thread has
    /// finished.
    /// </summary>
    public void run() {
      /* this function is being run in the separate thread
       */
      thread_is_done = false;
      if (p.words.Count == 0) {
          for (Match mm = r.Match(p.text); mm.Success && !request_to_stop; mm = mm.NextMatch()) {
              string s = mm.Groups[0].Value;
              entry item = new entry();
              // A word still at (-1,-1) has not been placed, and OnPaint skips it.
              item.x = item.y = -1;

              switch (s) {
              case "<b>":
                  item.word = "\x00" + s;
                  break;
              case "</b>":
                  item.word = "\x00" + s;
                  break;
              case "<a>":
                  item.word = "\x00" + s;
                  break;
              case "</a>":
                  item.word = "\x00" + s;
                  break;
              case "<hr>":
                  item.word = "\x00" + s;
                  break;
              default:
                  item.word = s;
                  break;
              }
              lock (p.me) {
                  p.words.Add(item);
              }
          }
      }
      thread_is_done = true;
      p.me.Invoke(p.me.RefreshDelegate);
    }
    private void sbValueChanged(object sender, EventArgs e) {
      offset = ScrollBar.Value;
      Invalidate();
    }
    public int ViewHeight { get { return view_height;}}
    /// <summary>
    /// OnPaint covers the whole control from the off-screen bitmap, so the background is not erased
    /// first.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs pevent) {
    }
    /// <summary>
    /// Images overlapping the visible band are drawn with a navy frame, then words are drawn with
    /// the same font switches as layout uses. Links are drawn bold, underlined and blue, and rules
    /// are drawn as a blue line over a black one between the image bounds.
    /// </summary>
    protected override void OnPaint(PaintEventArgs arg) {
        base.OnPaint(arg);

        Font cf = Font;//Font
        Font fb = new Font(Font.Name, Font.Size, FontStyle.Bold);
        Font fu = new Font(Font.Name, Font.Size, FontStyle.Bold | FontStyle.Underline);
        Color cc = ForeColor;

        // Returns before drawing anything until the first resize has created the buffer.
        if (offScreen == null) {
            return;
        }

        Graphics g = Graphics.FromImage(offScreen);
        g.Clear(Color.White);

        int screen_min = 0;
        int screen_max = Height;

        Rectangle r;
        foreach (image_entry ie in images) {
            r = ie.rect;
            r.Y -= offset;
            if ((r.Y + r.Height >= screen_min) && (r.Y <= screen_max)) {
                g.DrawImage(ie.bitmap, r, ie.src_rect, GraphicsUnit.Pixel);
                g.DrawRectangle(new Pen(Color.Navy), r);
            }
        }

        int sy;
        SizeF s = g.MeasureString("H", Font);
        line_height = (int)s.Height;

        lock (this) {

            foreach (entry item in words) {
                if (item.word.StartsWith("\x00", StringComparison.Ordinal)) {
                    switch (item.word) {
                    case "\x00<b>":
                        cf = fb;
                        break;
                    case "\x00</b>":
                        cf = Font;
                        break;
                    case "\x00<a>":
                        cf = fu;
                        cc = Color.Blue;
                        break;
                    case "\x00</a>":
                        cf = Font;
                        cc = ForeColor;
                        break;
                    case "\x00<hr>":
                        int hry = item.y - offset;
                        // continue here skips to the next word, not just out of the switch.
                        if (hry < screen_min - line_height)
                            continue;
                        if (hry > screen_max)
                            continue;

                        int x = 0;
                        int xx = Width;
                        foreach (image_entry ie in images) {
                            if ((ie.rect.Y + ie.rect.Height + MARGIN >= item.y) &&
                                (ie.rect.Y <= item.y + line_height + MARGIN)) {
                                switch (ie.alignment) {
                                case Align.Left:
                                    x = ie.rect.X + ie.rect.Width;
                                    break;
                                case Align.Right:
                                    xx = ie.rect.X;
                                    break;
                                case Align.Center:
                                    x = xx = 0;
                                    break;
                                }
                            }
                        }

                        x = x + MARGIN;
                        xx = xx - MARGIN;

                        // A rule is drawn only where more than 2 pixels remain between the bounds.
                        if (xx > (x + 2)) {
                            g.DrawLine(new Pen(Color.Blue), x,    hry, xx-1, hry);
                            g.DrawLine(new Pen(Color.Black), x+1,  hry + 1, xx, hry + 1);
                        }
                        break;
                    }
                } else if (item.x != -1 || item.y != -1) {
                    sy = item.y - offset;
                    if (sy < screen_min - line_height)
                        continue;

                    g.DrawString(item.word + " ", cf, new SolidBrush(cc), item.x, sy);
                    // Words were laid out top to bottom, so after the first one below the screen
                    // is drawn, the rest are skipped.
                    if (sy > screen_max)
                        break;
                }
            }
        }
        last_offset = offset;
        arg.Graphics.DrawImage(offScreen, new Rectangle(0, 0, Width, Height),
          new Rectangle(0, 0, Width, Height), GraphicsUnit.Pixel);
        g.Dispose();
    }
    private void onResize(object sender, System.EventArgs e) {
      // A new off-screen buffer is made for each size, at least 1x1 as the control is sized one
      // side at a time; the old one is not disposed.
      offScreen = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1));
      refreshLayout();
    }
    
    // The arrow keys scroll the text, so they reach onKeyDown.
    protected override bool IsInputKey(Keys keyData) {
      return true;
    }
    
    private void onKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
      // Up and Down scroll by 24 pixels per step; every step stops at Minimum and Maximum.
      int[] data = {24};
      switch(e.KeyCode) {
      // Right and Left page by one LargeChange and stop at the scroll bar's bounds.
      case System.Windows.Forms.Keys.Right :
        if (ScrollBar != null) {
           ScrollBar.Value = Math.Min(ScrollBar.Maximum, ScrollBar.Value + ScrollBar.LargeChange);
          return;
        }
        break;
      case System.Windows.Forms.Keys.Left :
        if (ScrollBar != null) {
          ScrollBar.Value = Math.Max(ScrollBar.Minimum, ScrollBar.Value - ScrollBar.LargeChange);
          return;
        }
        break;
      case System.Windows.Forms.Keys.Down:
        for (int i = 0; i < data.Length; i++) {
          ScrollBar.Value = Math.Min(ScrollBar.Maximum, ScrollBar.Value + data[i]);
          Refresh();
        }
        break;
      case System.Windows.Forms.Keys.Up:
        for (int i = 0; i < data.Length; i++) {
          ScrollBar.Value = Math.Max(ScrollBar.Minimum, ScrollBar.Value - data[i]);
          Refresh();
        }
        break;
      }
    }
	}
}
