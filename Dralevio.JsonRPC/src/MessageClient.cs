using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Dralevio.JsonRPC
{
	/// <summary>
	/// Client side implementation of the MessageExchange based on sockets.
	/// </summary>
	public class MessageClient : IDisposable
	{
		#region events

		/// <summary>
		/// Event called when a connection was succsssfully established.
		/// </summary>
		public event ConnectedHandler OnConnected;

		/// <summary>
		/// Event called when connecting failed.
		/// </summary>
		public event ConnectingFailedHandler OnConnectingFailed;

		/// <summary>
		/// Event called when a connection was closed by the remote host or by the client itself.
		/// </summary>
		public event DisconnectedHandler OnDisconnected;

		/// <summary>
		/// Event called when a message was received.
		/// </summary>
		public event MessageReceivedHandler OnMessageReceived;
		#endregion

		#region public properties

		/// <summary>
		/// Sets the number of bytes to be received at the same time. By default the value is 10240.
		/// </summary>
		public int ReceiveBufferLength = 10240;

		#endregion

		#region instance members
		/// <summary>
		/// Gets the endpoint the client is connected to.
		/// </summary>
		private IPEndPoint hostEndPoint;

		/// <summary>
		/// Gets the socket of the client.
		/// </summary>
		private Socket socket;

		/// <summary>
		/// If true the client is connected to the server.
		/// </summary>
		private bool isConnected = false;

		/// <summary>
		/// UTF-8 decoder keeping a character split across received chunks.
		/// </summary>
		private Decoder decoder = Encoding.UTF8.GetDecoder();
		#endregion

		#region instance constructor

		/// <summary>
		/// Instance constructor.
		/// </summary>
		/// <param name="hostName">DNS name of the host.</param>
		/// <param name="port">Port the host is listening on.</param>
		public MessageClient(string hostName, int port, bool connectSync = false)
		{
			// find the last IP from the DNS entry to connect to a hostname, if there are multiple entries, take the last one (IPv4)
			IPAddress[] hostAddresses = Dns.GetHostEntry(hostName).AddressList;
			hostEndPoint = new IPEndPoint(hostAddresses[hostAddresses.Length - 1], port);

			// create the socket
			socket = new Socket(hostEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

			// connect
			Connect(connectSync);
		}

		internal void Connect(bool connectSync)
		{
			if (connectSync)
			{
				// connect and block
				try
				{
					socket.Connect(hostEndPoint);
					isConnected = true;
				}
				catch
				{
					// the caller of a synchronous connect gets the failure
					throw;
				}

				// connection has been established, create new event arguments for receiving
				SocketAsyncEventArgs eventArgs = new SocketAsyncEventArgs();
				var b = new byte[ReceiveBufferLength];
				eventArgs.SetBuffer(b, 0, b.Length);

				// set callback function for complete event
				eventArgs.Completed += OnReceive;

				// activate receiving, returns true if the i/o operation has been started and the complete is fired later
				if (!socket.ReceiveAsync(eventArgs))
					// the complete event fire synchronously
					Receive(eventArgs);

				if (OnConnected != null)
					OnConnected(this);
			}
			else
			{
				// create an event handler to store persistent connection data
				SocketAsyncEventArgs connectEventArgs = new SocketAsyncEventArgs();

				// save the pointer to the socket
				connectEventArgs.UserToken = socket;

				// set the remote point we want to connect to
				connectEventArgs.RemoteEndPoint = hostEndPoint;

				// assing event handler on complete
				connectEventArgs.Completed += OnConnect;

				// start async connect
				socket.ConnectAsync(connectEventArgs);
			}
		}
		#endregion

		#region connection complete

		/// <summary>
		/// Handles the event after a connect operation is finished.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="args">The event information.</param>
		private void OnConnect(object sender, SocketAsyncEventArgs args)
		{
			isConnected = (args.SocketError == SocketError.Success);

			// check if connection has been succsesful
			if (args.SocketError != SocketError.Success)
			{
				// error occurd during connect
				if (OnConnectingFailed != null)
					OnConnectingFailed(this);
				return;
			}

			// connection has been established, create new event arguments for receiving
			SocketAsyncEventArgs eventArgs = new SocketAsyncEventArgs();
			var b = new byte[ReceiveBufferLength];
			eventArgs.SetBuffer(b, 0, b.Length);

			// set callback function for complete event
			eventArgs.Completed += OnReceive;

			// activate receiving, returns true if the i/o operation has been started and the complete is fired later
			if (!socket.ReceiveAsync(eventArgs))
				// the complete event fire synchronously
				Receive(eventArgs);

			if (OnConnected != null)
				OnConnected(this);
		}
		#endregion

		#region receive data

		/// <summary>
		/// Handles the receive operation.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="args">The event information.</param>
		private void OnReceive(object sender, SocketAsyncEventArgs args)
		{
			Receive(args);
		}
		#endregion

		#region send data

		/// <summary>
		/// Handles the event of sending the data.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The event information.</param>
		private void OnSend(object sender, SocketAsyncEventArgs args)
		{
			if (args.SocketError != SocketError.Success)
			{
				ProcessError(args);
			}
		}

		/// <summary>
		/// Handles the event of errors occured while receiving or sending data.
		/// </summary>
		/// <param name="args">The event information.</param>
		private void ProcessError(SocketAsyncEventArgs args)
		{
			Socket s = args.UserToken as Socket;
			if (s.Connected)
			{
				// close the socket associated with the client
				try
				{
					s.Shutdown(SocketShutdown.Both);
				}
				catch (Exception)
				{
					// throws if client process has already closed
				}
				finally
				{
					s.Close();
				}
			}

			isConnected = false;

			if (OnDisconnected != null)
				OnDisconnected(this, true);
		}
		#endregion

		#region message exchange

		/// <summary>
		/// Sends a message to a server.
		/// </summary>
		/// <param name="message">The data to send.</param>
		public void Send(string message)
		{
			if (isConnected)
			{
				Byte[] sendBuffer = Encoding.UTF8.GetBytes(message);

				SocketAsyncEventArgs sendEventArgs = new SocketAsyncEventArgs();
				sendEventArgs.SetBuffer(sendBuffer, 0, sendBuffer.Length);

				sendEventArgs.UserToken = socket;
				sendEventArgs.RemoteEndPoint = hostEndPoint;

				sendEventArgs.Completed += OnSend;

				socket.SendAsync(sendEventArgs);
			}
			else
			{
				throw new SocketException((int)SocketError.NotConnected);
			}
		}

		/// <summary>
		/// Method for message receiving.
		/// </summary>
		/// <param name="args">The event information.</param>
		private void Receive(SocketAsyncEventArgs args)
		{
			while (isConnected)
			{
				// check if all bytes have been transferred
				if (args.BytesTransferred == 0)
				{
					try
					{
						Disconnect();
					}
					catch
					{
						// Throws if client process has already closed
					}

					// on disonnected event
					if (OnDisconnected != null)
						OnDisconnected(this, false);
					return;
				}

				// received all data we have ok data (before the next receive, so chunks stay in order)
				var chars = new char[decoder.GetCharCount(args.Buffer, args.Offset, args.BytesTransferred)];
				string message = new string(chars, 0, decoder.GetChars(args.Buffer, args.Offset, args.BytesTransferred, chars, 0));

				if (OnMessageReceived != null)
					OnMessageReceived(this, message);

				// async. receive the next data
				SocketAsyncEventArgs eventArgs = new SocketAsyncEventArgs();
				var b = new byte[ReceiveBufferLength];
				eventArgs.SetBuffer(b, 0, b.Length);

				// set callback function for complete event
				eventArgs.Completed += OnReceive;

				// activate receiving
				if (socket.ReceiveAsync(eventArgs))
					return;

				// the complete event fire synchronously: the loop takes its data
				args = eventArgs;
			}
		}
		#endregion

		internal void Disconnect()
		{
			if (socket.Connected)
				socket.Disconnect(false);
			isConnected = false;
		}

		#region IDisposeable members

		/// <summary>
		/// Disposes of the object.
		/// </summary>
		public void Dispose()
		{
			// disposes of the socket
			socket.Close();

		}
		#endregion

		#region event handlers
		public delegate void ConnectedHandler(object sender);
		public delegate void ConnectingFailedHandler(object sender);
		public delegate void DisconnectedHandler(object sender, bool disconnectedByError);
		public delegate void MessageReceivedHandler(object sender, string message);
		#endregion
	}
}
