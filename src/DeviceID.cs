using System;
using System.Net.NetworkInformation;

namespace NorlaVan
{
	/// <summary>
	/// Identity of this device: the hardware address of its first network interface that has one.
	/// </summary>
	public class DeviceID
	{
		public byte[] ToByteArray()
		{
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				byte[] address = ni.GetPhysicalAddress().GetAddressBytes();
				foreach (byte b in address)
					if (b != 0)
						return address;
			}
			throw new Exception("No hardware address found");
		}
	}
}
