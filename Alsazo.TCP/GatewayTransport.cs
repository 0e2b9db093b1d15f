/*
 * Carries text commands to a gateway over one TCP connection and hands its replies to the driver's
 * DataHandler. Initialize stores the host and port that Start uses to build and connect the
 * client, and Stop disposes the client and reports the drop. Commands wait in a queue, and each
 * call to SendQueue sends one of them. SendQueue runs after each send request and again from the
 * receive callback after each reply, so queued commands follow the replies. Before a reply goes to
 * DataHandler it is trimmed, and a leading '~' is replaced by '?'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;

namespace Alsazo.TCP
{
	internal class GatewayTransport : ATransportDriver
	{
		#region Variables

		private IPAddress _host;
		private int _port;
		TCPClient _tcpClient;
		/// <summary>
		/// Holds the commands not yet written, oldest first, and is guarded by a lock on itself.
		/// </summary>
		private readonly Queue<string> CommandQueue = new Queue<string>();

		public bool Connected { get; private set; }

        #endregion
        #region Initialize

        public void Initialize(IPAddress host, int port)
        {
            _host = host;
            _port = port;
        }
        #endregion
        #region ATransportDriver Methods

        public override void SendMethod(string message, object[] parameters)
        {
            // A DiscoverDevices request becomes an empty command, which queues nothing but still
            // lets SendQueue send a pending command.
            SendCommand(message == "DiscoverDevices" ? "" : message);
        }

        public override void Start()
		{
			// The client is built on the first Start and after each Stop; a second Start without a
			// Stop reuses the existing client.
			if (_tcpClient == null)
            {
				_tcpClient = new TCPClient(_host.ToString(), _port, 1024);
				Connected = _tcpClient.ConnectToServer() == SocketErrorCodes.SOCKET_OK;
				if (!Connected)
				{
					Log("Socket not connected, check ip, port, username, password or power cycle device");
				}
				_tcpClient.ReceiveDataAsync(TCPCallback);
            }

			// Reports whether the connect attempt succeeded.
			if (ConnectionChanged != null)
				ConnectionChanged(Connected);
        }

		public override void Stop()
		{
			if (EnableLogging)
				Log("Alsazo Transport Stop");
			if (_tcpClient != null)
				_tcpClient.Dispose();
			_tcpClient = null;
			Connected = false;
			if (ConnectionChanged != null)
				ConnectionChanged(false);
		}

		public void SendCommand(string Command)
		{
			if (EnableLogging)
				Log(string.Format("Queueing Command: {0}", Command));
			if (Command.Length > 0)
				lock (CommandQueue)
					CommandQueue.Enqueue(Command);
			SendQueue();
		}

		private void SendQueue()
		{
			// The caller's thread and the receive callback both use the queue, one at a time.
			lock (CommandQueue)
			{
				if (CommandQueue.Count == 0)
					return;
				try
				{
					// Each command goes out with a trailing newline, and because ASCII gives one
					// byte per character, send.Length equals the byte count.
					string send = CommandQueue.Dequeue() + "\n";
					if (EnableLogging)
						Log(string.Format("Sending Command: {0}", send));
					_tcpClient.SendData(Encoding.ASCII.GetBytes(send), send.Length);
					_tcpClient.ReceiveDataAsync(TCPCallback);
				}
				catch (Exception ex)
				{
					ErrorLog.Error("SEND_COMMAND_ERR: {0}", ex.Message);
					ErrorLog.Error("SEND_COMMAND_STACK: {0}", ex.StackTrace);
				}
			}
		}

		// TCP callback
		private void TCPCallback(TCPClient tcpClient, int rxSize)
		{
			// A zero size skips decoding, so the callback only re-arms the receive and flushes the
			// queue.
			if (rxSize != 0)
			{
				if (EnableLogging)
					Log(string.Format("Received {0} bytes", rxSize));

				string incomingData = Encoding.Default.GetString(tcpClient.IncomingDataBuffer, 0, rxSize);

				if (EnableLogging)
					Log(string.Format("RX: {0}", incomingData));
				try
				{
					if (DataHandler != null)
					{
						string instring = incomingData.Trim();
						// An all-whitespace reply leaves instring empty, so First throws and the
						// catch below logs it without calling DataHandler.
						string devicestring = instring.First() == '~' ? string.Format("?{0}", instring.Substring(1)) : instring;
						if (EnableLogging)
							Log(string.Format("sending({1}) {0} to DataHandler", devicestring, devicestring.Length));
						DataHandler(devicestring);
					}
				}
				catch (Exception e)
				{
					ErrorLog.Error("TCPCAllback_ERR: {0}", e.Message);
				}
			}

			// Re-arms the receive on the client that called back, and sends the next queued command
			// after each reply or close.
			tcpClient.ReceiveDataAsync(TCPCallback);
			SendQueue();
		}


		#endregion

	}
}
