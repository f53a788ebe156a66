/*
 * Common base for method handlers. It keeps the container and the owning command channel.
 * SendResponse replies through that channel and skips requests without an id; with no result
 * argument, the reply carries a null result.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.WebView.Messages
{
    abstract class BaseHandler : ICefRPCMethodHandler
    {
        protected IUnityContainer container;
        protected CefRPCCommands commands;

        public abstract void Perform(string messageId, JArray args);

        public BaseHandler(IUnityContainer container, CefRPCCommands commands)
        {
            this.container = container;
            this.commands = commands;
        }

        protected void SendResponse(string messageId, JToken result = null)
        {
            if (!string.IsNullOrEmpty(messageId))
            {
                commands.SendResponse(messageId, result);
            }
        }
    }
}
