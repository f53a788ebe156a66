using System;
using System.Linq;

namespace GarmeVan.WebView.Cache
{
   static class ChromiumNameMangling {
      public static string GetUnmangledOrigin(string orign) {
         string[] parts = orign.Split('_');
         string scheme = parts[0];
         // The middle parts are joined back with '_', so a host that itself contains underscores
         // survives the split.
         string host = string.Join("_", parts.Skip(1).Take(parts.Length - 2).ToArray());
         string port = parts.Last();
         return String.Format("{0}{1}{2}{3}", scheme, scheme == "file" ? ":///" : "://", host, port == "0" ? "" : ":" + port);
      }

      public static string GetMangledOrigin(string origin) {
         string mangledOrign = origin.Replace(":///", "_").Replace("://", "_");
         // The colon is searched for only after the scheme separator has been replaced, so a colon
         // found here can only come before a port.
         int colonIndex = mangledOrign.IndexOf(':');
         if (colonIndex >= 0) {
            mangledOrign = mangledOrign.Replace(':', '_');
         }
         mangledOrign = mangledOrign.Replace("/", "_");

         if (colonIndex < 0) {
            mangledOrign = mangledOrign + "_0";
         }
         return mangledOrign;
      }
   }
}
