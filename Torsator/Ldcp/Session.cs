/*
 * Runs LDCP request and reply exchanges and gathers scan notifications over one Transport. Open
 * connects the transport and subscribes HandleMessageReceived, which sorts each incoming JSON-RPC
 * 2.0 message into one of two queues, each guarded by its own monitor. ExecuteCommand stamps a
 * request with the next id, sends it and waits on the response queue. PollForScanBlock waits on
 * the scan block queue. Either wait throws TimeoutException once Timeout milliseconds pass.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Torsator.Ldcp
{
	/// <summary>
	/// This class encapsulates and condenses the command interface between a client
	/// process and a device that supports the LDCP.
	/// </summary>
	internal class Session
	{
		/// <summary>
		/// Callers set "method" and may add "params". ExecuteCommand adds "id" with JObject.Add, so
		/// the request must not already contain one.
		/// </summary>
		public static JObject CreateEmptyRequestObject()
		{
			return new JObject()
			{
				{ "jsonrpc", new JValue("2.0") },
				{ "method", new JValue("") }
			};
		}

		public Session()
		{
			Timeout = DEFAULT_TIMEOUT;
			_responseQueue = new Queue<JObject>();
			_scanBlockQueue = new Queue<JObject>();
		}

		public void Open(Location location)
		{
			_transport = Transport.Create(location);
			_transport.MessageReceived += HandleMessageReceived;

			try
			{
				_transport.Connect(Timeout);
			}
			catch(Exception)
			{
				// Clearing the transport after a failed connect keeps Opened false before the
				// exception is rethrown.
				_transport = null;
				throw;
			}
		}

		public void Close()
		{
			if(_transport != null)
			{
				if(_transport.Connected)
				{
					_transport.Disconnect();
				}
				_transport = null;
			}
		}

		public JObject ExecuteCommand(JObject request)
		{
			lock(this)
			{
				// Locking on this lets only one command run at a time, so _id names the one reply
				// HandleMessageReceived will keep.
				request.Add("id", new JValue(++_id));
				// A reply that came after its command timed out must not answer this one.
				lock(_responseQueue)
					_responseQueue.Clear();

				_transport.TransmitMessage(request);

				lock(_responseQueue)
				{
					bool timedOut = false;
					if(_responseQueue.Count == 0)
					{
						// Monitor.Wait returns false when Timeout passes without a Pulse from
						// HandleMessageReceived.
						timedOut = !System.Threading.Monitor.Wait(_responseQueue, Timeout);
					}

					// A reply with another id is treated as a timeout.
					if(timedOut || (_responseQueue.Peek()["id"].Value<int>() != _id))
					{
						throw new TimeoutException();
					}

					JObject response = _responseQueue.Dequeue();
					if(response.ContainsKey("result"))
						return response;

					// A reply without "result" but with an error object holding an integer code
					// becomes an LdcpException with that code cast to LdcpErrorCode, whether or
					// not the code is a named member.
					if(((response["error"].Type == JTokenType.Object) && (response["error"] as JObject).ContainsKey("code")) && (response["error"]["code"].Type == JTokenType.Integer))
						throw new LdcpException((LdcpErrorCode)response["error"]["code"].Value<int>());

					throw new LdcpException(LdcpErrorCode.InvalidMessage);
				}
			}
		}

		public void EnableOobTransport(Location location)
		{
			_transport.EnableOOB(location);
		}

		public JObject PollForScanBlock()
		{
			lock (_scanBlockQueue)
			{
				bool timedOut = false;
				if(_scanBlockQueue.Count == 0)
				{
					timedOut = !System.Threading.Monitor.Wait(_scanBlockQueue, Timeout);
				}

				if (timedOut)
				{
					throw new TimeoutException();
				}

				return _scanBlockQueue.Dequeue();
			}
		}

		private void HandleMessageReceived(JObject message)
		{
			if(!((message.ContainsKey("jsonrpc")) && (message["jsonrpc"].Value<string>() == "2.0")))
				return;

			if(message.ContainsKey("result") || message.ContainsKey("error"))
			{
				if(message.ContainsKey("id"))
				{
					lock(_responseQueue)
					{
						// Replies with any other id are dropped, so the queue never holds more
						// than the one current reply.
						if(message["id"].Value<int>() == _id)
						{
							_responseQueue.Clear();
							_responseQueue.Enqueue(message);
							System.Threading.Monitor.Pulse(_responseQueue);
						}
					}
					return;
				}
			}

			if(message.ContainsKey("method") && (message["method"].Value<string>() == "notification/laserScan") && message.ContainsKey("params") && (!message.ContainsKey("id")))
			{
				lock(_scanBlockQueue)
				{
					// Once 32 blocks are buffered, the oldest is discarded, so a reader that falls
					// behind loses old blocks and the queue stays at 32.
					if(_scanBlockQueue.Count == SCAN_BLOCK_BUFFERING_COUNT)
					{
						_scanBlockQueue.Dequeue();
					}

					_scanBlockQueue.Enqueue(message);
					System.Threading.Monitor.Pulse(_scanBlockQueue);
				}
				return;
			}
		}

		/// <summary>
		/// Default in milliseconds, used for the connect and for each wait on a reply or a scan
		/// block.
		/// </summary>
		static readonly int DEFAULT_TIMEOUT = 3000;
		static readonly int SCAN_BLOCK_BUFFERING_COUNT = 32;

		public int Timeout { get; set; }

		public bool Opened
		{
			get
			{
				return (_transport != null) && _transport.Connected;
			}
		}

		Transport _transport;
		int _id;

		Queue<JObject> _responseQueue;
		Queue<JObject> _scanBlockQueue;
	}
}
