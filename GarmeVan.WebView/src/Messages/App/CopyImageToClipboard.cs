/*
 * Copies an image file, named by the message, to the Windows clipboard and then deletes the file.
 * The work runs on a new background STA thread, because the Windows Forms clipboard needs an STA
 * thread. The response is sent without waiting for that thread. The file is first loaded as a GDI+
 * Bitmap. If that fails, its bytes are decoded as WebP. Every failure is swallowed.
 */
using Imazen.WebP;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GarmeVan.WebView.Messages.App
{
   internal class CopyImageToClipboard : BaseHandler {
      public CopyImageToClipboard(IUnityContainer container, CefRPCCommands commands) : base(container, commands) {
         // nothing to do
      }

      public override void Perform(string messageId, JArray args) {
         var path = (string)args[0];

         RunSTATask(() => {
            try {
               using (var bmp = new Bitmap(path)) {
                  Clipboard.SetImage(bmp);
               }
            } catch {
               /* if default loading fails, try webp decoder */
               try {
                  using (var inputStream = File.OpenRead(path)) {
                     byte[] data = ReadFully(inputStream);
                     using (Bitmap bmp = new SimpleDecoder().DecodeFromBytes(data, data.Length)) {
                        Clipboard.SetImage(bmp);
                     }
                  }
               } catch { /* unsupported format */ }
            }
            try {
               // Runs whether or not the copy worked, so the file is consumed either way.
               File.Delete(path);
            } catch { /* nothing */ }

            // The value is ignored. It exists only because RunSTATask takes a Func<T>.
            return 0;
         });

         // Sent right after the thread starts, so it does not mean the image is already on the
         // clipboard.
         this.SendResponse(messageId, null);
      }

      /// <summary>
      /// Reads in 16 KiB chunks until Read returns 0, then returns all the bytes read.
      /// </summary>
      public static byte[] ReadFully(Stream input) {
         byte[] buffer = new byte[16 * 1024];
         using (MemoryStream ms = new MemoryStream()) {
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
               ms.Write(buffer, 0, read);
            }
            return ms.ToArray();
         }
      }

      public static Task<T> RunSTATask<T>(Func<T> function) {
         // The task is created without being started, and RunSynchronously runs it on the new
         // thread. The returned task completes when the function returns there.
         var task = new Task<T>(function, TaskCreationOptions.DenyChildAttach);

         var thread = new Thread(task.RunSynchronously);
         // Being a background thread, it does not keep the process alive at exit.
         thread.IsBackground = true;
         thread.SetApartmentState(ApartmentState.STA);
         thread.Start();

         return task;
      }
   }
}
