/*
 * Keeps a table of cancel actions keyed by request id. Other code registers an action while a
 * request is outstanding and unregisters it when done. An incoming cancelRequest message runs and
 * removes the matching action, and disposal runs every action still pending. Every access to the
 * table locks on the dictionary itself.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.WebView.Contracts;
using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.WebView.Messages
{
    class CancelRequestHandler : BaseHandler, ICancelRequestHandler
    {
        private Dictionary<string, System.Action> registeredCancelableRequests = new Dictionary<string, System.Action>();

        public CancelRequestHandler(IUnityContainer container, CefRPCCommands commands)
            : base(container, commands)
        {
        }

        public void Dispose()
        {
            lock (registeredCancelableRequests)
            {
                // The table is copied and cleared first, so each pending action runs exactly once
                // and the table is empty afterwards.
                var actions = registeredCancelableRequests.Values.ToArray();
                registeredCancelableRequests.Clear();

                foreach (var action in actions)
                {
                    action();
                }
            }
        }

        public override void Perform(string messageId, JArray args)
        {
            var requestId = (string)args[0];

            System.Action action;
            lock (registeredCancelableRequests)
            {
                if (registeredCancelableRequests.TryGetValue(requestId, out action))
                    registeredCancelableRequests.Remove(requestId);
            }

            // The action is invoked outside the lock and after removal, so a second cancel for the
            // same id finds nothing. An unknown id is ignored but still gets a reply.
            if (action != null)
            {
                action();
            }

            SendResponse(messageId);
        }

        public void RegisterCancelableRequest(string requestId, System.Action action)
        {
            lock (registeredCancelableRequests)
            {
                // Add throws if the id is already registered.
                registeredCancelableRequests.Add(requestId, action);
            }
        }

        public void UnregisterCancelableRequest(string requestId)
        {
            lock (registeredCancelableRequests)
            {
                registeredCancelableRequests.Remove(requestId);
            }
        }
    }
}
