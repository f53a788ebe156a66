/*
 * Handles the release of a page's script context. It raises the web view's PageUnloaded event and
 * lets the DisplayDialog handler show dialogs again.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.WebView;
using System.Linq;

namespace GarmeVan.WebView.Messages.View
{
   internal class ContextReleased : BaseHandler {
      private ChromiumWebView webView;

      public ContextReleased(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
         this.webView = webView;
      }

      public override void Perform(string messageId, JArray args) {
         if (this.webView.PageUnloaded != null) {
            this.webView.PageUnloaded();
         }

         // First throws if no DisplayDialog handler is registered, so one must be registered
         // before this message arrives.
         var dialog = this.commands.MessageHandlers.Values.First(v => v is DisplayDialog);
         ((DisplayDialog)dialog).CanDisplayDialogs = true;

         this.SendResponse(messageId, null);
      }
   }
}
