using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torsator.Ldcp
{
	/// <summary>
	/// This is an abstract class that provides the means for bidirectional communications between
	/// the client and a LDCP enabled device.
	/// </summary>
	internal abstract class Transport
	{
		/// <summary>
		/// Create an instance of the Transport class based on the location object.
		/// </summary>
		/// <param name="location">A subtype of Location describing the device's physical location.</param>
		/// <returns></returns>
		public static Transport Create(Location location)
		{
			if(location is NetworkLocation)
				return new NetworkTransport(location as NetworkLocation);

			return null;
		}

		public event Action<JObject> MessageReceived;

		public abstract void Connect(int timeout);
		public abstract void Disconnect();
		public abstract void TransmitMessage(JObject message);
		public abstract void EnableOOB(Location location);
		public abstract bool Connected { get; }

		protected void OnMessageReceived(JObject message)
		{
			if(MessageReceived != null)
			{
				MessageReceived(message);
			}
		}
	}

	/// <summary>
	/// This class implements the methods of a Transport object for TCP/UDP communications.
	/// </summary>
	internal class NetworkTransport : Transport
	{
		public NetworkTransport(NetworkLocation location)
		{
			_primaryClient = new TcpClient();
			_deviceAddress = new IPEndPoint(location.Address, location.Port);

			_oobClient = new UdpClient();

			_receiveBuffer = new byte[1024];
			_lineBuilder = new MemoryStream(_receiveBuffer.Length);
		}

		public override void Connect(int timeout)
		{
			IAsyncResult result = _primaryClient.BeginConnect(_deviceAddress.Address, _deviceAddress.Port, null, null);
			// The wait result is ignored; the Connected check below decides what happens.
			result.AsyncWaitHandle.WaitOne(timeout);
			if(_primaryClient.Connected)
			{
				_networkStream = _primaryClient.GetStream();
				_networkStream.BeginRead(_receiveBuffer, 0, _receiveBuffer.Length, new AsyncCallback(PrimaryChannelReadCallback), this);
			}
			else
			{
				try
				{
					if(!result.IsCompleted)
						throw new TimeoutException();

					// EndConnect rethrows the socket error from a finished failed connect.
					_primaryClient.EndConnect(result);
				}
				finally
				{
					// The closed TcpClient cannot be reused, so a new Open makes a new transport.
					_primaryClient.Close();
				}
			}
		}

		public override void Disconnect()
		{
			_primaryClient.Close();
			_oobClient.Close();
			_lineBuilder.SetLength(0);
		}

		public override void TransmitMessage(JObject message)
		{
			// Messages are framed as one JSON object per line, ended by CR LF.
			string messageLine = JsonConvert.SerializeObject(message) + "\r\n";
			byte[] messageLineChars = System.Text.Encoding.ASCII.GetBytes(messageLine);
			_networkStream.BeginWrite(messageLineChars, 0, messageLineChars.Length, new AsyncCallback(PrimaryChannelWriteCallback), this);
		}

		/// <summary>
		/// Enables the UDP transport for the out-of-band stream.
		/// </summary>
		/// <param name="location">Network address identifying the local OOB stream endpoint.</param>
		public override void EnableOOB(Location location)
		{
			_oobClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			_oobClient.Client.Bind(new IPEndPoint((location as NetworkLocation).Address, (location as NetworkLocation).Port));
			_oobClient.BeginReceive(new AsyncCallback(OobChannelReadCallback), this);
		}

		/// <summary>
		/// Copies the line content in the provided MemoryStream and returns the copy as a response
		/// or notification object.
		/// </summary>
		/// <param name="buffer">A stream containing LDCP request/response/notification data.</param>
		/// <returns>A response or notification object tree.</returns>
		private JObject ParseIncomingMessage(MemoryStream buffer)
		{
			try
			{
				// Only lines that begin with '{' are parsed; anything else or a parse error gives
				// null and the line is dropped.
				if(buffer.GetBuffer()[0] == '{') // probably JSON
				{
					return JsonConvert.DeserializeObject<JObject>(new StreamReader(buffer).ReadToEnd());
				}
				return null;
			}
			catch(System.Exception)
			{
				return null;
			}
		}

		private static void PrimaryChannelReadCallback(IAsyncResult result)
		{
			NetworkTransport state = result.AsyncState as NetworkTransport;

			int endIndex = 0;

			try
			{
				// A read error or a closed stream stops the read loop for good, because no new
				// read is started.
				endIndex = state._networkStream.EndRead(result);
			}
			catch
			{
				return;
			}

			if(endIndex == 0)
				return;

			int startIndex = 0;
			int index = 0;
			while(index < endIndex)
			{
				if((state._receiveBuffer[index] == '\r') || (state._receiveBuffer[index] == '\n'))
				{
					// Empty lines, as between CR and LF, are skipped; text held from the last read
					// is finished here.
					if((index > startIndex) || (state._lineBuilder.Length > 0)) // current line has content
					{
						state._lineBuilder.Write(state._receiveBuffer, startIndex, index - startIndex);
						state._lineBuilder.Seek(0, SeekOrigin.Begin);
						JObject response = state.ParseIncomingMessage(state._lineBuilder);
						if(response != null)
						{
							state.OnMessageReceived(response);
						}
						state._lineBuilder.SetLength(0);
					}

					startIndex = ++index;
				}
				else
				{
					++index;
				}
			}

			// A partial line is kept in _lineBuilder and finished by the next read; a line may be
			// longer than the 1024-byte buffer.
			if(index > startIndex)
			{
				state._lineBuilder.Write(state._receiveBuffer, startIndex, (index - startIndex));
			}

			try
			{
				state._networkStream.BeginRead(state._receiveBuffer, 0, state._receiveBuffer.Length, new AsyncCallback(PrimaryChannelReadCallback), state);
			}
			catch(ObjectDisposedException)
			{ }
		}

		private static void PrimaryChannelWriteCallback(IAsyncResult result)
		{
			NetworkTransport state = result.AsyncState as NetworkTransport;

			try
			{
				state._networkStream.EndWrite(result);
			}
			catch(ObjectDisposedException)
			{ }
		}

		private static void OobChannelReadCallback(IAsyncResult result)
		{
			NetworkTransport state = result.AsyncState as NetworkTransport;
			try
			{
				// The received datagram is thrown away and only the receive loop is kept going.
				state._oobClient.EndReceive(result, ref state._senderAddress);
				state._oobClient.BeginReceive(new AsyncCallback(OobChannelReadCallback), state);
			}
			catch(ObjectDisposedException)
			{ }
		}

		TcpClient _primaryClient;
		IPEndPoint _deviceAddress;

		UdpClient _oobClient;
		IPEndPoint _senderAddress;

		NetworkStream _networkStream;
		byte[] _receiveBuffer;
		System.IO.MemoryStream _lineBuilder;

		public override bool Connected
		{
			get
			{
				return _primaryClient.Connected;
			}
		}
	}
}
