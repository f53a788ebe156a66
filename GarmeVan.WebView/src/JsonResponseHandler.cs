/*
 * Lets one thread block until a JSON reply with a given id arrives, while other callers hand in
 * replies or cancel. TryProvideResponse keeps only a reply whose id matches and signals an event.
 * WaitForResponse then returns that reply, or an error object with the same id on timeout,
 * cancellation, a null reply or an exception. Dispose releases both events.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading;

namespace GarmeVan.WebView
{
	internal class JsonResponseHandler : IDisposable
	{
		private int id;
		private JObject response;
		private ManualResetEvent responseReceivedEvent = new ManualResetEvent(initialState: false);
		private ManualResetEvent responseCancelEvent = new ManualResetEvent(initialState: false);

		public JsonResponseHandler(int id)
		{
			this.id = id;
		}

		public bool TryProvideResponse(JObject response)
		{
			if ((int)response["id"] != id)
			{
				return false;
			}
			this.response = response;
			responseReceivedEvent.Set();
			return true;
		}

		public JObject WaitForResponse()
		{
			try
			{
				// Waits at most 20 seconds. WaitAny returns the position of the signaled handle in
				// this array, so 0 means a reply was stored and 1 means Cancel ran.
				int signaledIndex = WaitHandle.WaitAny(new WaitHandle[2]
				{
					responseReceivedEvent,
					responseCancelEvent
				}, TimeSpan.FromSeconds(20.0));
				switch (signaledIndex)
				{
				case WaitHandle.WaitTimeout:
					return new JObject
					{
						{
							"id",
							id
						},
						{
							"error",
							"Operation timed out."
						}
					};
				case 1:
					return new JObject
					{
						{
							"id",
							id
						},
						{
							"error",
							"Operation canceled."
						}
					};
				case 0:
					if (response == null)
					{
						return new JObject
						{
							{
								"id",
								id
							},
							{
								"error",
								"Operation returnd null response."
							}
						};
					}
					return response;
				default:
					return new JObject
					{
						{
							"id",
							id
						},
						{
							"error",
							$"Operation aborted ({signaledIndex})."
						}
					};
				}
			}
			catch (Exception ex)
			{
				return new JObject
				{
					{
						"id",
						id
					},
					{
						"error",
						$"Operation failed ({ex})."
					}
				};
			}
		}

		internal void Cancel()
		{
			responseCancelEvent.Set();
		}

		public void Dispose()
		{
			responseCancelEvent.Dispose();
			responseReceivedEvent.Dispose();
		}
	}
}
