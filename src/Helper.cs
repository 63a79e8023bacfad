using System;

namespace NorlaVan
{
	public class Helper
	{
		/// <summary>
		/// 0 means no error; any other code of a service reply throws, and the caller shows the
		/// message.
		/// </summary>
		public static void processRegistrationErrorCode(int code)
		{
			if (code != 0)
				throw new Exception("The service returned error code " + code + ".");
		}
	}
}
