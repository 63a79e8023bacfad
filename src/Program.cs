using System;
using System.Windows.Forms;

namespace NorlaVan
{
	public static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(Start());
		}

		/// <summary>
		/// Reads the settings and creates the main window, which fills the screen as every form
		/// does on the phone; that runs its layout.
		/// </summary>
		public static AlvaLin Start()
		{
			Options.init();
			AlvaLin.reader = new AlvaLin();
			AlvaLin.reader.FormBorderStyle = FormBorderStyle.None;
			AlvaLin.reader.StartPosition = FormStartPosition.Manual;
			AlvaLin.reader.Bounds = Screen.PrimaryScreen.WorkingArea;
			return AlvaLin.reader;
		}
	}
}
