/*
 * Looks up the string-table entry named by the message's first argument and returns it as a JSON
 * string value.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;

namespace GarmeVan.WebView.Messages.App
{
   internal class GetString : BaseHandler {
      private IStringTable stringTable;

      public GetString(IUnityContainer container, CefRPCCommands commands) : base(container, commands) {
         this.stringTable = container.Resolve<IStringTable>();
      }
      public override void Perform(string messageId, JArray args) {
         var value = (string)args[0];
         this.SendResponse(messageId, new JValue(this.stringTable.GetString(value)));
      }
   }
}
