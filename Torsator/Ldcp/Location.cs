using System.Net;

namespace Torsator.Ldcp
{
	/// <summary>
	/// This is an abstract base class to represent the Location of a sensor device.
	/// </summary>
	public abstract class Location
	{
	}

	/// <summary>
	/// This class represents the Location of a sensor device on a network.
	/// </summary>
	public class NetworkLocation : Location
	{
		/// <summary>
		/// Create a NetworkLocation object.
		/// </summary>
		/// <param name="address">Network address of the device.</param>
		/// <param name="port">Network port of the device.</param>
		public NetworkLocation(IPAddress address, int port)
		{
			// The address and port are used as given, with no checks.
			Address = address;
			Port = port;
		}

		/// <summary>
		/// Gets or sets the network address of the device.
		/// </summary>
		public IPAddress Address { get; set; }

		/// <summary>
		/// Gets or sets the network port of the device.
		/// </summary>
		public int Port { get; set; }
	}
}
