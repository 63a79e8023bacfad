using System;
using System.Windows.Forms;

namespace NorlaVan
{
	/// <summary>
	/// One title offered by a service, with the user's pending changes; sorted by title.
	/// </summary>
	public class TitleEntry : IComparable
	{
		public bool subscribed;
		public bool subscribed_original;
		public bool ordered;
		public string CID;
		public string title;
		public string country;
		// null while the title's country is not shown
		public ListViewItem li;

		/// <summary>
		/// A subscribed title shows the list's image.
		/// </summary>
		public void update()
		{
			if (li != null)
				li.ImageIndex = subscribed ? 0 : -1;
		}

		public int CompareTo(object o)
		{
			return string.Compare(title, ((TitleEntry)o).title);
		}
	}
}
