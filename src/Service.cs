namespace NorlaVan
{
	/// <summary>
	/// A delivery service this device is registered with, as stored in the settings file.
	/// </summary>
	public class Service
	{
		public string Name = "";
		public string Url = "";
		public string User = "";
		public string ActivationNumber = "";
		public string ClientName = "";
	}
}
