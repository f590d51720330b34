using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Torsator.Ldcp
{
	/// <summary>
	/// This class wraps the behaviour of a Torsator Light Detection and Ranging
	/// sensor with a simple object model based on the .NET framework.
	/// 
	/// It is recommended to use a single Device instance per physical device.
	/// The managed library performs reasonable efforts to ensure thread safety,
	/// however no warranties are provided.
	/// </summary>
	public class Device
	{
		private Session _session;

		/// <summary>
		/// Creates a new Torsator Light Detection and Ranging Device.
		/// </summary>
		/// <param name="location">An object that specifies the address and port of the attached Torsator LDCP enabled Device.</param>
		public Device(Location location)
		{
			Location = location;

			_session = new Session();
		}

		/// <summary>
		/// Opens a primary communications session with the Torsator Light Detection and Ranging Device.
		/// </summary>
		public void Open()
		{
			_session.Open(Location);

			// The out-of-band setting is read from the device right after connect, so Open sends
			// requests and can throw a timeout.
			if(IsOobEnabled())
			{
				int targetPort = GetOobTargetPort();
				// Binds the local UDP socket on all interfaces at the port the device sends to.
				NetworkLocation oobLocation = new NetworkLocation(System.Net.IPAddress.Any, targetPort);
				_session.EnableOobTransport(oobLocation);
			}
		}

		/// <summary>
		/// Closes the primary communications session with the Torsator Light Detection and Ranging Device.
		/// </summary>
		public void Close()
		{
			_session.Close();
		}

		/// <summary>
		/// Gets the sample frequency of the sensor hardware in Hz.
		/// </summary>
		public int GetScanFrequency()
		{
			JObject readScanFreqRequest = Session.CreateEmptyRequestObject();
			readScanFreqRequest["method"] = "settings/get";
			readScanFreqRequest.Add("params", new JObject() { { "entry", new JValue("scan.frequency") } });

			JObject response = _session.ExecuteCommand(readScanFreqRequest);
			// Throws if the response has no integer in result.
			return response["result"].Value<int>();
		}

		/// <summary>
		/// Sets the sample frequency of the sensor hardware in Hz.
		/// </summary>
		/// <param name="frequency">The desired sample frequency of the sensor hardware in Hz.</param>
		public void SetScanFrequency(int frequency)
		{
			JObject setScanFreqRequest = Session.CreateEmptyRequestObject();
			setScanFreqRequest["method"] = "settings/set";
			setScanFreqRequest.Add("params", new JObject() { { "entry", new JValue("scan.frequency") }, { "value", new JValue(frequency) } });

			_session.ExecuteCommand(setScanFreqRequest);
		}

		/// <summary>
		/// Persists the current configuration settings.
		/// </summary>
		public void PersistSettings()
		{
			JObject persistSettingsRequest = Session.CreateEmptyRequestObject();
			persistSettingsRequest["method"] = "settings/persist";

			_session.ExecuteCommand(persistSettingsRequest);
		}

		/// <summary>
		/// Reboots the device.
		/// </summary>
		public void Reboot()
		{
			JObject rebootRequest = Session.CreateEmptyRequestObject();
			rebootRequest["method"] = "device/reboot";

			_session.ExecuteCommand(rebootRequest);
		}

		/// <summary>
		/// Instructs the device to start publishing scan data.
		/// </summary>
		public void StartStreaming()
		{
			JObject startStreamingRequest = Session.CreateEmptyRequestObject();
			startStreamingRequest["method"] = "scan/startStreaming";

			_session.ExecuteCommand(startStreamingRequest);
		}

		/// <summary>
		/// Instructs the device to stop publishing scan data.
		/// </summary>
		public void StopStreaming()
		{
			JObject stopStreamingRequest = Session.CreateEmptyRequestObject();
			stopStreamingRequest["method"] = "scan/stopStreaming";
			
			_session.ExecuteCommand(stopStreamingRequest);
		}

		/// <summary>
		/// Reads the next available complete scan frame from the device.
		/// </summary>
		/// <returns>The next scan frame.</returns>
		public ScanFrame ReadScanFrame()
		{
			ScanFrame frame = new ScanFrame();
			int blockIndex = 0;

			// A frame is made of blocks 0 to 7 in order; any block out of sequence throws away the
			// partial frame; a block 0 out of sequence starts a new one, any other waits for block 0.
			while(blockIndex < 8)
			{
				ScanBlock block = ReadScanBlock();

				if(block.BlockId != blockIndex)
				{
					blockIndex = 0;
					if(block.BlockId != 0)
						continue;
				}

				if(blockIndex == 0)
				{
					frame = new ScanFrame();
					// The timestamp of a frame is the one from its block 0.
					frame.Timestamp = block.Timestamp;
					frame.Layers.Add(new ScanFrame.FrameData());
				}

				// Only layer 0 is gathered; the blocks of other layers are read and ignored.
				frame.Layers[0].Ranges.AddRange(block.Layers[0].Ranges);
				frame.Layers[0].Intensities.AddRange(block.Layers[0].Intensities);

				++blockIndex;
			}

			return frame;
		}

		/// <summary>
		/// Reads the next available scan block from the device.
		/// </summary>
		/// <returns>The next scan block.</returns>
		private ScanBlock ReadScanBlock()
		{
			JObject notification = _session.PollForScanBlock();

			ScanBlock block = new ScanBlock();
			block.BlockId = notification["params"]["block"].Value<int>();
			block.Timestamp = notification["params"]["timestamp"].Value<uint>();

			int layerCount = ((JArray)notification["params"]["layers"]).Count;

			for(int i = 0; i < layerCount; ++i)
			{
				block.Layers.Add(new ScanBlock.BlockData());

				JObject layer = ((JArray)notification["params"]["layers"])[i] as JObject;
				byte[] rawRanges = System.Convert.FromBase64String(layer["ranges"].Value<string>());
				// Ranges are unsigned 16-bit values in the machine byte order, two bytes each; an
				// odd last byte is ignored.
				for(int j = 0; j < rawRanges.Length / 2; ++j)
				{
					block.Layers[i].Ranges.Add(System.BitConverter.ToUInt16(rawRanges, 2 * j));
				}

				byte[] rawIntensities = System.Convert.FromBase64String(layer["intensities"].Value<string>());
				// Intensities take one byte each.
				for(int j = 0; j < rawIntensities.Length; ++j)
				{
					block.Layers[i].Intensities.Add(rawIntensities[j]);
				}
			}

			return block;
		}

		/// <summary>
		/// Determines if the out-of-band transport is enabled on the sensor device.
		/// </summary>
		/// <returns>True if the out-of-band transport is enabled, otherwise false.</returns>
		public bool IsOobEnabled()
		{
			JObject request = Session.CreateEmptyRequestObject();
			request["method"] = "settings/get";
			request.Add("params",
				new JObject
				{
					{ "entry", new JValue("transport.oob.enabled") },
				});

			JObject response = _session.ExecuteCommand(request);
			return response["result"].Value<bool>();
		}

		/// <summary>
		/// Gets the target port for the out-of-band transport.
		/// </summary>
		/// <returns>The target port for the out-of-band transport.</returns>
		public int GetOobTargetPort()
		{
			JObject request = Session.CreateEmptyRequestObject();
			request["method"] = "settings/get";
			request.Add("params",
				new JObject
				{
					{ "entry", new JValue("transport.oob.targetPort") },
				});

			JObject response = _session.ExecuteCommand(request);
			return response["result"].Value<int>();
		}

		/// <summary>
		/// Gets or sets the location information of the sensor.
		/// </summary>
		public Location Location { get; set; }

		/// <summary>
		/// Gets or sets the timeout in milliseconds for primary transport operations.
		/// </summary>
		public int Timeout
		{
			get
			{
				return _session.Timeout;
			}
			set
			{
				_session.Timeout = value;
			}
		}

		/// <summary>
		/// Determines whether a primary communication session is open with the sensor device.
		/// </summary>
		public bool Opened
		{
			get
			{
				return _session.Opened;
			}
		}
	}
}
