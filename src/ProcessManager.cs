using System;
using System.Diagnostics;

namespace NorlaVan
{
	public class ProcessManager
	{
		/// <summary>
		/// Starts the program app with the command line args; info is not used. Returns whether
		/// the program started.
		/// </summary>
		public static bool CreateProcess(string app, string args, object info)
		{
			try
			{
				return Process.Start(app, args) != null;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
