/*
 * Reads a zip archive that holds a layout.xml document plus named resource entries such as text
 * and images. Open scans the archive for layout.xml, parses it into the public xml field and
 * stores the path. The page, language and issue-id queries read that parsed document. getResource
 * and getBitmap reopen the archive from the stored path on every call and stream through it until
 * the named entry appears, so they need a prior successful Open. Close clears the path, the
 * document and the cached page count together.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Xml;

using ICSharpCode.SharpZipLib.Zip;

namespace NorlaVan
{
	public class MobileNewspaperFile
	{
		/// <summary>
		/// States of the byte-by-byte scan in getBitmap: HEADER tests the first byte, PNG_HEADER
		/// consumes the signature, then length, type, data and CRC repeat for each chunk; DONE
		/// stops all parsing.
		/// </summary>
		private enum PngState {HEADER, PNG_HEADER, DONE, PNG_CHUNK_LENGTH, PNG_CHUNK_TYPE, PNG_CHUNK_DATA, PNG_CHUNK_CRC};
		/// <summary>
		/// Path of the open archive; null means nothing is open, which is what isOpen tests.
		/// </summary>
		private string filename;
		public XmlDocument xml;
		/// <summary>
		/// Cached page count; 0 means not counted yet, so an empty document is recounted on every
		/// call.
		/// </summary>
		private int n_pages;

		public MobileNewspaperFile()
		{

		}

		public bool isOpen()
		{
			return filename != null;
		}

		public bool Open(string filename)
		{
			return Open(filename, true);
		} 

		/// <summary>
		/// Returns false when the archive cannot be read, and also when it reads but holds no
		/// layout.xml; in that second case filename is still set, so isOpen reports true.
		/// </summary>
		public bool Open(string filename, bool waiting_cursor)
		{
			if (waiting_cursor)
			{
				Cursor.Current = Cursors.WaitCursor;
			}

			ZipInputStream ifs = null;
			try
			{
				ifs = new ZipInputStream(File.OpenRead(filename));
				// Reset first so a document or count from an earlier Open does not survive this
				// one.
				xml = null;
				n_pages = 0;
				ZipEntry entry;
				while ((entry = ifs.GetNextEntry()) != null)
				{
					if (entry.Name == "layout.xml")
					{
						xml = new XmlDocument();

						MemoryStream ms = new MemoryStream();

						int wrote;
						byte[] buffer = new byte[2048];
						// Read returns 0 at the end of the current entry, not of the archive, so
						// this copies exactly one entry into memory.
						while (true)
						{
							wrote = ifs.Read(buffer, 0, buffer.Length);
							if (wrote > 0)
							{
								ms.Write(buffer, 0, wrote);
							}
							else
							{
								break;
							}
						}

						// Rewind so XmlDocument.Load parses from the first byte.
						ms.Seek(0, SeekOrigin.Begin);

						xml.Load(ms);
						ms.Close();
						// Stops scanning at layout.xml; later entries are never read here.
						break;
					}
				}
				ifs.Close();
				this.filename = filename;
			}
			catch (Exception e)
			{
				if (ifs != null)
				{
					ifs.Close();
				}
				if (waiting_cursor)
				{
					Cursor.Current = Cursors.Default;
				}
				// The message is shown only with waiting_cursor set, so the quiet overload fails
				// without any notice.
				if (waiting_cursor)
				{
					MessageBox.Show("Error on open file:" + e.Message);
				}
				
				return false;
			}

			if (waiting_cursor)
			{
				Cursor.Current = Cursors.Default;
			}
			return xml != null; // Errors have been reported in the MessageBoxes - we do not need to report it again 
		}

		public bool Close()
		{
			filename = null;
			xml = null;
			n_pages = 0;
			return true;
		}

		/// <summary>
		/// Joins the root attributes CID, date (dd/MM/yyyy, rewritten as yyyyMMdd) and version
		/// (zero-padded to four digits) around fixed digits: CID "AB" and version "7" give "AB" +
		/// yyyyMMdd + "000000" + "0007" + "1001". A missing attribute or bad parse shows a message
		/// and returns "".
		/// </summary>
		public string getIssueId()
		{
			try
			{
				string CID = xml.DocumentElement.Attributes["CID"].Value;
				string version = xml.DocumentElement.Attributes["version"].Value;
				string date = xml.DocumentElement.Attributes["date"].Value;

				DateTime dt = DateTime.ParseExact(date, "dd/MM/yyyy", null);
				return string.Format("{0}{1}000000{2:0000}1001", CID, dt.ToString("yyyyMMdd"), int.Parse(version));
			}
			catch(Exception e)
			{				
				MessageBox.Show(e.Message);
				return "";
			}
		}

		/// <summary>
		/// Counts "page" children of every root child named "pages", adding across all such
		/// sections; returns 0 when no document is loaded.
		/// </summary>
		public int getNumberOfPages()
		{
			if (n_pages > 0)
			{
				return n_pages;
			}
			n_pages = 0;
			if (xml != null)
			{
				foreach (XmlNode child in xml.DocumentElement.ChildNodes)
				{
					if (child.Name == "pages")
					{
						foreach (XmlNode page in child.ChildNodes)
						{
							if (page.Name == "page")
							{
								n_pages++;
							}
						}
					}
				}
			}
			return n_pages;
		}

		/// <summary>
		/// i counts down across page elements in document order, across all "pages" sections, so i
		/// = 0 gives the first; a negative or too-large i returns null.
		/// </summary>
		public XmlNode getPageNode(int i)
		{
			if (xml != null)
			{
				foreach (XmlNode child in xml.DocumentElement.ChildNodes)
				{
					if (child.Name == "pages")
					{
						foreach (XmlNode page in child.ChildNodes)
						{
							if (page.Name == "page")
							{
								if (i-- == 0)
								{
									return page;
								}
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Falls back to "en" when the document or its language attribute is missing.
		/// </summary>
		public string getLanguage()
		{
			string lang = "en";
			try
			{
				lang = xml.DocumentElement.Attributes["language"].Value;
			}
			catch(Exception)
			{
			}
			return lang;
		}

		public string getResource(string file)
		{
			return getResource(file, true);
		}

		/// <summary>
		/// Decodes the named entry as UTF-8 and returns "" if none matches; scanning continues past
		/// a match, so with repeated names the last one wins.
		/// </summary>
		public string getResource(string file, bool wait_cursor)
		{
			if (wait_cursor)
			{
				Cursor.Current = Cursors.WaitCursor;
			}

			GC.Collect();

			string res = "";

			ZipInputStream ifs = new ZipInputStream(File.OpenRead(filename));
			ZipEntry entry;
			while ((entry = ifs.GetNextEntry()) != null)
			{
				if (entry.Name == file)
				{
					MemoryStream ms = new MemoryStream();

					int wrote;
					byte[] buffer = new byte[1024];
					while (true)
					{
						wrote = ifs.Read(buffer, 0, buffer.Length);
						if (wrote <= 0)
						{
							break;
						}
						ms.Write(buffer, 0, wrote);
					}
					ms.Seek(0, SeekOrigin.Begin);
				
					byte[] binry = ms.ToArray();
					ms.Close();
					ms = null;

					res = Encoding.UTF8.GetString(binry, 0, binry.Length);
				}
			}
			
			ifs.Close();
			ifs = null;

			GC.Collect();
			if (wait_cursor)
			{
				Cursor.Current = Cursors.Default;
			}
			return res;
		}

		/// <summary>
		/// Passes a throwaway colour, so the palette colour is discarded.
		/// </summary>
		public Bitmap getBitmap(string file)
		{
			Color ignore = Color.Empty;
			return getBitmap(file, ref ignore);
		}

		/// <summary>
		/// Copies the matched entry to memory while scanning its PNG chunks, then decodes it; any
		/// exception while reading or decoding gives null, as does a missing entry. For a PNG with
		/// a PLTE chunk, bg_color becomes the first palette entry; otherwise it is left as passed
		/// in.
		/// </summary>
		public Bitmap getBitmap(string file, ref Color bg_color)
		{
			Cursor.Current = Cursors.WaitCursor;

			GC.Collect();
			
			Bitmap res = null;

			// Request and entry names are split the same way, so directory and file name are
			// compared separately.
			string the_dir = Path.GetDirectoryName(file);
			string the_file = Path.GetFileName(file);

			ZipInputStream ifs = new ZipInputStream(File.OpenRead(filename));
			try
			{
				ZipEntry entry;
				while ((entry = ifs.GetNextEntry()) != null)
				{
					string this_dir = Path.GetDirectoryName(entry.Name);
					string this_file = Path.GetFileName(entry.Name);

					if (this_dir == the_dir && this_file == the_file)
					{
						MemoryStream ms = new MemoryStream();

						int wrote;
						byte[] buffer = new byte[1024];

						// STATE MACHINE:
						// We read data for PNG image.
						// During reading of PLTE chunk we get BG color from it
						PngState state = PngState.HEADER;
						// Counts bytes consumed in the current state; reset whenever a multi-byte
						// field ends.
						int state_pos = 0;
						string header = "";
						uint chunk_length = 0;
						string chunk_type = "";

						while (true)
						{
							wrote = ifs.Read(buffer, 0, buffer.Length);
							if (wrote <= 0)
							{
								break;
							}

							// Parse buffer
							int i;
							for(i = 0; i < wrote; i++)
							{
								byte b = buffer[i];
								switch(state)
								{
									case PngState.HEADER:
										// 0x89 is the first PNG signature byte; any other first
										// byte sends the scan to DONE, and the data is still
										// copied unchanged for Bitmap to judge.
										if (b == 0x89)
										{
											state = PngState.PNG_HEADER;
										}
										else
										{
											state = PngState.DONE;		// Cannot recognize (yet we will pass it as is)
										}
										break;

									// Consumes the remaining 7 signature bytes, keeping the first
									// three to compare with "PNG"; on a mismatch state_pos runs
									// past 7 and the rest of the file is only copied.
									case PngState.PNG_HEADER:
										if (state_pos < 3)
										{
											header += (char)b;
										}
										if (++state_pos == 7)
										{
											if (header == "PNG")
											{
												state = PngState.PNG_CHUNK_LENGTH;
												chunk_length = 0;
												state_pos = 0;
											}
										}
										break;

									case PngState.PNG_CHUNK_LENGTH:
										// Big-endian length: bytes 00 00 00 0D give 13.
										chunk_length <<= 8;
										chunk_length |= b;
										if (++state_pos == 4)
										{
											chunk_type = "";
											state_pos = 0;
											state = PngState.PNG_CHUNK_TYPE;
										}
										break;

									case PngState.PNG_CHUNK_TYPE:
										chunk_type += (char)b;
										if (++state_pos == 4)
										{
											state_pos = 0;
											state = PngState.PNG_CHUNK_DATA;
										}
										break;

									case PngState.PNG_CHUNK_DATA:
										// Only data bytes 0, 1 and 2 are used, as red, green and
										// blue, which is the first palette entry; Color.FromArgb
										// with three values makes it opaque.
										if (chunk_type == "PLTE")		// Palette - 3 bytes per color : 
										{
											switch(state_pos)
											{
												case 0:
													bg_color = Color.FromArgb(b, bg_color.G, bg_color.B);
													break;

												case 1:
													bg_color = Color.FromArgb(bg_color.R, b, bg_color.B);
													break;

												case 2:
													bg_color = Color.FromArgb(bg_color.R, bg_color.G, b);
													break;
											}
										}
										else if (chunk_type == "tRNS")	// (Palette) Transparency - make it fully opaque
										{
											// The byte is changed in buffer before the whole
											// buffer is written to the stream below, so the
											// decoded image sees the altered value.
											buffer[i] = 255;	// Force opaqueness - some PNGs come with weird ways to indicate opaquebess
										}
										if (++state_pos == chunk_length)
										{
											state_pos = 0;
											state = PngState.PNG_CHUNK_CRC;
										}
										break;

									// The four CRC bytes are skipped, then the next chunk's length
									// begins.
									case PngState.PNG_CHUNK_CRC:
										// Not used yet
										if (++state_pos == 4)
										{
											state_pos = 0;
											state = PngState.PNG_CHUNK_LENGTH;
										}
										break;

								}
							}

							// Written after parsing so the tRNS edits reach the stream.
							ms.Write(buffer, 0, wrote);
						}

						ms.Seek(0, SeekOrigin.Begin);

						res = new Bitmap(ms);
						ms.Close();
						ms = null;

						// Stops at the first matching entry.
						break;
					}
				}
			}
			catch (Exception)
			{
				res = null;
			}

			ifs.Close();
			ifs = null;
			GC.Collect();

			Cursor.Current = Cursors.Default;

			return res;
		}
	}
}
