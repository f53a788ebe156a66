/*
 * Handlers of the requests the Chromium process sends on the app channel to the WebViewApp itself;
 * each answers with a null result.
 */
using System;
using System.Threading;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.WebViewApp.AppMethods
{
    /// <summary>Sets an event (ready).</summary>
    internal class SetEvent : RunAction
    {
        public SetEvent(IUnityContainer container, ICefAppCommands appCommands, ManualResetEvent resetEvent)
            : base(container, appCommands, () => resetEvent.Set())
        {
        }
    }

    /// <summary>Runs an action (pong).</summary>
    internal class RunAction : ICefRPCMethodHandler
    {
        private readonly ICefAppCommands appCommands;
        private readonly Action action;

        public RunAction(IUnityContainer container, ICefAppCommands appCommands, Action action)
        {
            this.appCommands = appCommands;
            this.action = action;
        }

        public void Perform(string messageId, JArray args)
        {
            action();
            appCommands.SendResponse(messageId, null);
        }
    }

    /// <summary>Acknowledges the process's shutdown notice.</summary>
    internal class Shutdown : RunAction
    {
        public Shutdown(IUnityContainer container, ICefAppCommands appCommands)
            : base(container, appCommands, () => { })
        {
        }
    }
}
