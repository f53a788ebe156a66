/*
 * Answers whether the page at a URL-encoded address may use the object model. An address that
 * System.Uri cannot parse gets false. Any other address gets the result of the legacy access
 * check.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using System;
using System.Net;

namespace GarmeVan.WebView.Messages.App
{
   internal class MustApplyObjectModel : BaseHandler {
      private IGarmeVanLegacy skLegacy;

      public MustApplyObjectModel(IUnityContainer container, CefRPCCommands commands) : base(container, commands) {
         this.skLegacy = container.Resolve<IGarmeVanLegacy>();
      }
      public override void Perform(string messageId, JArray args) {
         var url = WebUtility.UrlDecode((string)args[0]);

         Uri parsedUrl;
         try {
            parsedUrl = new Uri(url);
         } catch {
            this.SendResponse(messageId, new JValue(false));
            return; // url invalid
         }

         var result = this.skLegacy.HasObjectModelAccess(parsedUrl);
         SendResponse(messageId, new JValue(result));
      }
   }
}
