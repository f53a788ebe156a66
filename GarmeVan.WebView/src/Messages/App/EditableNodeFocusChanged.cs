/*
 * Shows the on-screen keyboard while an editable page node has focus and hides it when focus
 * leaves, based on the message's boolean argument.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts.SkLegacy;
using GarmeVan.Objects.Contracts;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.WebView.Messages.App
{
   internal class EditableNodeFocusChanged : BaseHandler {
      private IOnScreenKeyboard onScreenKeyboard;

      public EditableNodeFocusChanged(IUnityContainer container, CefRPCCommands commands) : base(container, commands) {
         this.onScreenKeyboard = container.Resolve<IOnScreenKeyboard>();
      }

      public override void Perform(string messageId, JArray args) {
         var inputNodeHasFocus = (bool)args[0];
         this.onScreenKeyboard.Visible = inputNodeHasFocus;
         this.SendResponse(messageId, null);
      }
   }
}
