using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Dralevio.JsonRPC
{
	/// <summary>
	/// Server side implementation of the MessageExchange based on sockets.
	/// </summary>
	public class MessageServer : IDisposable
	{
		#region static members

		/// <summary>
		/// Globla synchronization root.
		/// </summary>
		private static object globalSyncRoot = new object();

		/// <summary>
		/// Last client id that was used for a connection.
		/// </summary>
		private static int lastClientId = 0;
		#endregion

		#region instance members

		/// <summary>
		/// The socket of the server.
		/// </summary>
		private Socket socket;

		/// <summary>
		/// The list of clients where key is client id and value is connected client socket.
		/// </summary>
		private Dictionary<int, Socket> connectedClients = new Dictionary<int, Socket>();

		/// <summary>
		/// The UTF-8 decoder of each client, keeping a character split across received chunks.
		/// </summary>
		private Dictionary<int, Decoder> decoders = new Dictionary<int, Decoder>();
		#endregion

		#region events

		/// <summary>
		/// Event called when a client has connected.
		/// </summary>
		public event ClientConnectedHandler OnClientConnected;

		/// <summary>
		/// Event called when a client has disconnected.
		/// </summary>
		public event ClientDisconnectedHandler OnClientDisconnected;

		/// <summary>
		/// Event called when a new client is about to connect.
		/// </summary>
		public event ClientConnectingHandler OnClientConnecting;

		/// <summary>
		/// Event called when a message was received from a client.
		/// </summary>
		public event MessageReceivedHandler OnMessageReceived;
		#endregion

		#region public properties
		/// <summary>
		/// Gets the port the server listens to.
		/// </summary>
		public int Port { get; private set; }

		/// <summary>
		/// Sets the number of bytes to be received at the same time on the server. by default the value is 10240.
		/// </summary>
		public int ReceiveBufferLength = 10240;

		#endregion

		#region private members

		/// <summary>
		/// Mutex of the server.
		/// </summary>
		private Mutex mutex = new Mutex();

		#endregion

		#region instance constructor

		/// <summary>
		/// Instance constructor.
		/// </summary>
		/// <param name="port">Port to listen to.</param>
		public MessageServer(int port)
		{
			// remeber the port the server will listent to
			Port = port;

			// listen to all addresses
			IPEndPoint localEP = new IPEndPoint(IPAddress.Any, port);

			// create a socket
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			// bind the socket to the port
			socket.Bind(localEP);

			// listen for connections and accept 10 connections in a backlog
			socket.Listen(10);

			// as soon as we have listen we wait for connections
			StartAccept();
		}

		/// <summary>
		/// Instance constructor.
		/// </summary>
		/// <param name="portRangeStart">Starting port in a port listen range.</param>
		/// <param name="portRangeEnd">Last port in a port listen range.</param>
		public MessageServer(int portRangeStart, int portRangeEnd)
		{
			for (int port = portRangeStart; port <= portRangeEnd; port++)
			{
				try
				{
					// listen to all addresses
					IPEndPoint localEP = new IPEndPoint(IPAddress.Any, port);

					// create a socket
					socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

					// bind the socket to the port
					socket.Bind(localEP);

					Port = port;
				}
				catch
				{
					socket.Dispose();
					socket = null;

					// throw on the last port
					if (port == portRangeEnd)
						throw;

					continue;
				}
				break;
			}

			// listen for connections and accept 10 connections in a backlog
			socket.Listen(10);

			// as soon as we have listen we wait for connections
			StartAccept();
		}
		#endregion

		#region connect and close methods

		/// <summary>
		/// Method to start accept the incomming connection.
		/// </summary>
		protected void StartAccept()
		{
			SocketAsyncEventArgs args = new SocketAsyncEventArgs();

			// create an event receier
			args.Completed += new EventHandler<SocketAsyncEventArgs>(OnAcceptCompleted);

			if (!socket.AcceptAsync(args))
			{
				// accept method call has completed synchronously
				ProcessAccept(args);
			}
		}
		#endregion

		#region send data methods

		/// <summary>
		/// Handles the event of sending the data.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The event information.</param>
		private void OnSend(object sender, SocketAsyncEventArgs args)
		{
			if (args.SocketError != SocketError.Success)
			{
				int clientId = (int)args.UserToken;

				FireClientDisconnected(clientId, true); 
			}
		}

		#endregion

		#region event firing

		/// <summary>
		/// Fires the event on client connected.
		/// </summary>
		/// <param name="clientId">Id of the connected client.</param>
		private void FireClientConnected(int clientId)
		{
			// check if anybody is registered to the event
			if (OnClientConnected != null)
			{
				// fire event
				OnClientConnected(this, clientId);
			}
		}

		/// <summary>
		/// Fires the event on client disconnected.
		/// </summary>
		/// <param name="clientId">Id of the disconnected client.</param>
		/// <param name="disconnectedByError">True if the client was disconnected by error.</param>
		private void FireClientDisconnected(int clientId, bool disconnectedByError)
		{
			// remove client from list
			lock (connectedClients)
			{
				// find the client
				Socket clientSocket;
				if (connectedClients.TryGetValue(clientId, out clientSocket) == true)
				{
					try
					{
						// dispose socket
						clientSocket.Dispose();
					}

					catch
					{
					}

					// remove client from list
					connectedClients.Remove(clientId);
					decoders.Remove(clientId);
				}
			}

			// check if anybody is registered to the event
			if (OnClientDisconnected != null)
			{
				// fire event
				OnClientDisconnected(this, clientId, disconnectedByError);
			}
		}
		#endregion

		#region public methods

		/// <summary>
		/// Sends a message to all connected clients.
		/// </summary>
		/// <param name="message">The message.</param>
		public void Send(string message)
		{
			int[] clients = null;

			lock (connectedClients)
			{
				clients = System.Linq.Enumerable.ToArray(connectedClients.Keys);
			}

			foreach (int c in clients)
				Send(c, message);
		}

		/// <summary>
		/// Sends a message to a client with the given client <see cref="Socket"/>.
		/// </summary>
		/// <param name="clientId">Id of the client to send the message to.</param>
		/// <param name="message">The message to be sent.</param>
		public void Send(int clientId, string message)
		{
			Socket clientSocket = null;

			lock (connectedClients)
			{
				// try to find the client
				if (connectedClients.TryGetValue(clientId, out clientSocket) == false)
					// client not connected, trash message, otherwise the .Net Framework will generate an exception in the next SendAsync
					return;
			}

			Byte[] sendBuffer = Encoding.UTF8.GetBytes(message);

			SocketAsyncEventArgs args = new SocketAsyncEventArgs();
			args.SetBuffer(sendBuffer, 0, sendBuffer.Length);

			// store the client id so we can use it in the event of send complete
			args.UserToken = clientId;  

			// set the remote endpoint
			args.RemoteEndPoint = clientSocket.RemoteEndPoint;

			// add an event handler
			args.Completed += OnSend;

			clientSocket.SendAsync(args);
		}
		#endregion

		#region receiving data methods

		/// <summary>
		/// Handles the incomming completed connection.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event information.</param>
		private void OnAcceptCompleted(object sender, SocketAsyncEventArgs e)
		{
			ProcessAccept(e);
		}

		/// <summary>
		/// Method to pocess the incomming completed connection.
		/// </summary>
		/// <param name="e">The event information.</param>
		private void ProcessAccept(SocketAsyncEventArgs e)
		{
			Socket clientSocket = e.AcceptSocket;

			if (e.SocketError == SocketError.Success && clientSocket.Connected)
			{
				// check if the client is accepted
				bool acceptClient = true;
				if (OnClientConnecting != null)
					OnClientConnecting(this, clientSocket, ref acceptClient);

				// if not we close the socket
				if (!acceptClient)
				{
					clientSocket.Dispose();
					StartAccept();
					return;
				}

				// generate a new id for the client entry
				int cliendId = 0;
				lock (globalSyncRoot)
				{
					cliendId = lastClientId;
					lastClientId++;
				}

				// add client to the collection
				lock (connectedClients)
				{
					connectedClients.Add(cliendId, clientSocket);
					decoders.Add(cliendId, Encoding.UTF8.GetDecoder());
				}

				// create an event arguments to handle received data
				SocketAsyncEventArgs recieveEventArgs = new SocketAsyncEventArgs();
				recieveEventArgs.UserToken = cliendId;

				// assign the handler function
				recieveEventArgs.Completed += OnReceive;

				// attachg buffer
				recieveEventArgs.SetBuffer(new Byte[ReceiveBufferLength], 0, ReceiveBufferLength);

				// activate receiving returns true if the io operation has been started and the complete is fired later
				if (!clientSocket.ReceiveAsync(recieveEventArgs))
					// the complete event fired syncronously
					ProcessReceive(recieveEventArgs);

				// wait for new connections
				StartAccept();

				// generate event if anyone is registered
				FireClientConnected(cliendId);
			}
			else if (e.SocketError != SocketError.OperationAborted)
				// the accept failed (not by Dispose), wait for new connections
				StartAccept();
		}

		/// <summary>
		/// Method to process the received data.
		/// </summary>
		/// <param name="args">The event information.</param>
		private void ProcessReceive(SocketAsyncEventArgs args)
		{
			int clientId = (int)args.UserToken;

			// if clientId goes to negative we cancel receiving
			if (clientId < 0)
				return;

			// find client
			Socket clientSocket;
			Decoder decoder;

			lock (connectedClients)
			{
				if (connectedClients.TryGetValue(clientId, out clientSocket) == false)
					// the requested client is no more connected
					return;
				decoder = decoders[clientId];
			}

			// check if all data has been transfered and the connection has been closed
			if (args.BytesTransferred == 0)
			{
				// the remote host has closed the connection
				// and we close all connections
				FireClientDisconnected(clientId, false);

				// we can not read anymore so we return
				return;
			}

			// we read all data (before the next receive, so chunks stay in order)
			var chars = new char[decoder.GetCharCount(args.Buffer, args.Offset, args.BytesTransferred)];
			string data = new string(chars, 0, decoder.GetChars(args.Buffer, args.Offset, args.BytesTransferred, chars, 0));

			// fire event
			if (OnMessageReceived != null)
				OnMessageReceived(this, clientId, data);

			// async. receive the next data
			SocketAsyncEventArgs recieveEventArgs = new SocketAsyncEventArgs();

			// set the user token to the client id
			recieveEventArgs.UserToken = clientId;

			// set callback function for complete event
			recieveEventArgs.Completed += OnReceive;

			// attaching a buffer
			recieveEventArgs.SetBuffer(new Byte[ReceiveBufferLength], 0, ReceiveBufferLength);

			// activate receiving returns true if the io operation has been started and the complete is fired later
			if (!clientSocket.ReceiveAsync(recieveEventArgs))
				// the complete event fired syncronously; handled on the pool so that the stack does not grow with each chunk
				ThreadPool.QueueUserWorkItem(state => ProcessReceive(recieveEventArgs));
		}

		/// <summary>
		/// Handles the event of data receiving.
		/// </summary>
		private void OnReceive(object sender, SocketAsyncEventArgs args)
		{
			ProcessReceive(args);
		}
		#endregion

		#region IDisposeable members

		/// <summary>
		/// Disposes of the object.
		/// </summary>
		public void Dispose()
		{
			lock (connectedClients)
			{
				if (socket != null)
					// disposes of the socket
					socket.Dispose();

				// set the socket to null so we can test
				socket = null;

				// and closes the clients' sockets, ending their receiving
				foreach (var clientSocket in connectedClients.Values)
					clientSocket.Dispose();
				connectedClients.Clear();
				decoders.Clear();
			}
		}
		#endregion

		#region event handler

		public delegate void ClientConnectedHandler(object sender, int clientId);
		public delegate void ClientConnectingHandler(object sender, Socket clientSocket, ref bool accepted);
		public delegate void ClientDisconnectedHandler(object sender, int clientId, bool disconnectedByError);
		public delegate void MessageReceivedHandler(object sender, int clientId, string message);
		#endregion
	}
}
