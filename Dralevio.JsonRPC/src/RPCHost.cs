using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Dralevio.JsonRPC
{
	/// <summary>
	/// Extends <see cref="RPCHostBase"/> and handles remote procedure calls.
	/// </summary>
	public class RPCHost : RPCHostBase
	{
		#region members

		/// <summary>
		/// <see cref="MessageClient"/> of the communication channel.
		/// </summary>
		private MessageClient client;

		/// <summary>
		/// <see cref="MessageServer"/> of the communication channel.
		/// </summary>
		private MessageServer server;

		/// <summary>
		/// List of pending async responses where key is message id and value is <see cref="Response"/>.
		/// </summary>
		private Dictionary<string, Response> pendingResponses = new Dictionary<string, Response>();

		/// <summary>
		/// Buffer of received data of each client (key is client id) that has not yet formed a complete message.
		/// </summary>
		Dictionary<int, string> receivedDataBuffers = new Dictionary<int, string>();
		#endregion

		#region instance constructor
		/// <summary>
		/// Instance constructor.
		/// </summary>
		/// <param name="client"><see cref="MessageClient"/> of the communication channel.</param>
		/// <param name="useGuidsAsId">Use guids as <see cref="JsonRPCId.Id">.</param>
		/// <param name="knownTypes">Types to use in <see cref="RPCHostBase"/>.</param>
		public RPCHost(MessageClient client, bool useGuidsAsId, IEnumerable<Type> knownTypes = null)
            : base(useGuidsAsId, knownTypes)
		{
			this.client = client;
			this.client.OnMessageReceived += client_OnMessageReceived;
			this.client.OnDisconnected+=client_OnDisconnected;
		}

		/// <summary>
		/// Instance constructor.
		/// </summary>
		/// <param name="server"><see cref="MessageServer"/> of the communication channel.</param>
		/// <param name="useGuidsAsId">Use guids as <see cref="JsonRPCId.Id">.</param>
		/// <param name="knownTypes">Types to use in <see cref="RPCHostBase"/>.</param>
		public RPCHost(MessageServer server, bool useGuidsAsId, IEnumerable<Type> knownTypes = null)
			: base(useGuidsAsId, knownTypes)
		{
			this.server = server;
			this.server.OnMessageReceived += server_OnMessageReceived;
		}
		#endregion

		#region RPCHostBase members

		/// <summary>
		/// Invokes a rempote procedure.
		/// </summary>
		/// <param name="jsonRequest">Method invocation information.</param>
		/// <param name="returnType">Type of the response value.</param>
		/// <returns></returns>
		public override Response Invoke(Request jsonRequest, Type returnType)
		{
			// checks if the client wants to receive a response from the procedure
			if (returnType == typeof(void))
				// no response
				returnType = null;

			// to which side we want to send the message
			if (server != null)
			{
				// this is a server - we send a message synchronously
				server.Send(jsonRequest.ToJsonString(this));

				// requests on the server never expect responses
				return null;
			}
			else if (client != null)
			{
				lock(pendingResponses)
				{
					if (returnType != null)
					{
						// create a response handler
						var response = (Response)Activator.CreateInstance(typeof(Response<>).MakeGenericType(returnType));

						// assign the request id to response as well so we can identify it
						response.Id = jsonRequest.Id;

						// send the message asynchronously
						client.Send(jsonRequest.ToJsonString(this));

						// register response for waitin
						pendingResponses.Add(jsonRequest.Id, response);

						// return response handler so the caller can wait for it
						return response;
					}
					else
					{
						// send the message asynchronously
						client.Send(jsonRequest.ToJsonString(this));
					}
				}
			}
			return null;
		}
		#endregion

		#region MessageServer events

		/// <summary>
		/// Handles the event when a message is received by a server.
		/// </summary>
		/// <param name="sender">The sender <see cref="MessageServer">.</param>
		/// <param name="clientId">Identification of the message sender.</param>
		/// <param name="message">The received message</param>
		private void server_OnMessageReceived(object sender, int clientId, string message)
		{
			Receive(clientId, message);
		}
		#endregion

		#region MessageClient events

		/// <summary>
		/// Handles the event when a message is received by a client.
		/// </summary>
		/// <param name="sender">The sender <see cref="MessageClient">.</param>
		/// <param name="message">The received message.</param>
		private void client_OnMessageReceived(object sender, string message)
		{
			Receive(-1, message);
		}
		#endregion

		#region communication

		/// <summary>
		/// Tries to get method calls and return values from client/server messages.
		/// </summary>
		/// <param name="clientId">Identification of the message sender.</param>
		/// <param name="message">The received message.</param>
		private void Receive(int clientId, string message)
		{
			lock (syncRoot)
			{
				List<string> allReceivedMessages = new List<string>(); 
				string receivedDataBuffer;
				receivedDataBuffers.TryGetValue(clientId, out receivedDataBuffer);

				// we do not know if the whole message is transfered or not. we try to detect a complete JSON
				// message and handle it as soon as the message is complete
				string completedMessage = receivedDataBuffer;

				try
				{
					// we keep collecting the received data in a buffer
					receivedDataBuffer += message;    

					completedMessage = receivedDataBuffer;

					// we try to find a } sign in the message buffer. if we do not find the sign there is not enough data for a complete JSON message
					int jsonEndElementIndex;
					while ((jsonEndElementIndex = IndexOfJsonEndElement(receivedDataBuffer)) >= 0)
					{
						// we have detected a } so we assume the message is complete
						// we remove the processed message from the message buffer
						string processedMessage = receivedDataBuffer.Substring(0, jsonEndElementIndex + 1);
						allReceivedMessages.Add(processedMessage);
						receivedDataBuffer = receivedDataBuffer.Remove(0, jsonEndElementIndex + 1);

						// we handle the new message
						HandleMessage(clientId, processedMessage);
					}

					if (receivedDataBuffer.Length > 0)
						receivedDataBuffers[clientId] = receivedDataBuffer;
					else
						receivedDataBuffers.Remove(clientId);
				}

				catch (Exception e)
				{
					try
					{
						string eventSource = "JsonRPC";

						if (!EventLog.SourceExists(eventSource))
							EventLog.CreateEventSource(eventSource, eventSource);

						using (EventLog log = new EventLog())
						{
							log.Source = eventSource;
							string msg = completedMessage + ": " + string.Join(", ", allReceivedMessages) + '\n' + '\n' + e.StackTrace + '\n' + '\n' + e.Message;
							log.WriteEntry(msg, EventLogEntryType.Error);
						}
					}

					catch
					{ }

					throw;
				}
			}
		}

		/// <summary>
		/// Handles an incomed and completed request or response message.
		/// </summary>
		/// <param name="clientId">Id of the client who sent the message.</param>
		/// <param name="completedMessage">Received message.</param>
		private void HandleMessage(int clientId, string completedMessage)
		{
			Task t = new Task(() =>
			{
				// the sent message is either a request or a response by the same time, so we convert it back two times
				// first we try to convert it to a request and check if the member Method is set; if so then we pass the data
				// to the local request handler

				try
				{
					// remote host requested a method call
					bool isRequestHandled = HandleRequest(completedMessage, clientId);

					// remote host send a response to a previous request
					if (!isRequestHandled)
						HandleResponse(completedMessage);
				}

				catch
				{
					// empty
				}
			});
			t.Start();   
		}
		#endregion

		#region pendingResponses

		private void client_OnDisconnected(object sender, bool disconnectedByError)
		{
			lock (pendingResponses)
			{
				// remove response entry from collection
				foreach (var item in pendingResponses.ToArray())
				{
					pendingResponses.Remove(item.Key);
					item.Value.Error = new Error(new InvalidOperationException("Disconnected"));
					item.Value.IsCompleted = true;
					item.Value.FireOnCompleted();
				}
			}
		}
		#endregion

		#region request and response handling

		/// <summary>
		/// Handles a <see cref="Request"/> message.
		/// </summary>
		/// <param name="message">The received message.</param>
		/// <param name="clientId">Identification of the message sender.</param>
		/// <returns>True if this was a request, false if not.</returns>
		private bool HandleRequest(string message, int clientId)
		{
			// deserialize JSON message to a JsonRPC object
			var serializer = new DataContractJsonSerializer(typeof(JsonRPCId), KnownTypes);
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(message)))
			{
				// deserialize
				JsonRPCId id = (JsonRPCId)serializer.ReadObject(stream);

				// reset to the beginning so we can deserialize the full message again
				stream.Position = 0;

				// deserialize the JSON message to a request object
				string responseMessage = null;
				try
				{
					serializer = new DataContractJsonSerializer(typeof(Request), KnownTypes);

					// deserialize full message (as it is a request with Method and Params)
					var request = (Request)serializer.ReadObject(stream);

					// handle request
					if (string.IsNullOrEmpty(request.Method))
						return false;

					responseMessage = InvokeLocal(request).ToJsonString(this);
				}

				catch (Exception e)
				{
					var err = new Response<object>() { Id = id.Id, Error = new Error(e) };
					Trace.WriteLine("EVMEREL: Error while handling message:\r\n" + message + "\r\nError:\r\n" + err.Error.Message);
					responseMessage = err.ToJsonString(this);
				}

				if (client != null)
				{
					// send response directly
					client.Send(responseMessage);
				}
				else if (server != null)
				{
					server.Send(clientId, responseMessage);
				}
			}

			// request successfully handled
			return true;
		}

		/// <summary>
		/// Handles a <see cref="Response"/> message.
		/// </summary>
		/// <param name="message">The received message.</param>
		/// <returns>True if this was a response, false if not.</returns>
		private bool HandleResponse(string message)
		{
			// deserialize JSON message to a JsonRPC object
			var serializer = new DataContractJsonSerializer(typeof(JsonRPCId), KnownTypes);
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(message)))
			{
				// deserialize and try to find an request entry with the same id
				JsonRPCId response = (JsonRPCId)serializer.ReadObject(stream);

				// find message type in the list of messages that expect a response
				Response pendingResponse;
				lock (pendingResponses)
				{
					if (pendingResponses.TryGetValue(response.Id, out pendingResponse) == false)
						// no response was expected
						return false;

					pendingResponses.Remove(response.Id);
				}
				// deserialize full message
				Response deserializedResponse;
				try
				{
					deserializedResponse = (Response)JsonConvert.DeserializeObject(message, pendingResponse.GetType(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
				}
				catch (Exception e)
				{
					// the message does not read as the expected response: the caller gets the error
					deserializedResponse = (Response)Activator.CreateInstance(pendingResponse.GetType());
					deserializedResponse.Error = new Error(e);
				}

				// assign values to the pending response so the caller, who is waiting for the response can receive it
				pendingResponse.Error = deserializedResponse.Error;
				pendingResponse.RawResult = deserializedResponse.RawResult;
				pendingResponse.IsCompleted = true;

				// fire on completed callback
				pendingResponse.FireOnCompleted();
			}

			// the response has been successfully handled
			return true;
		}

		/// <summary>
		/// Removes an pending response entry.
		/// </summary>
		/// <param name="id">Id of the pending response.</param>
		internal void RemovePendingResponseEntry(string id)
		{
			lock (pendingResponses)
			{
				// remove response entry from collection
				pendingResponses.Remove(id);
			}
		}
		#endregion
	}
}
