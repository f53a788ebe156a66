/*
 * Fills a fixed English text for each dialog type with the given properties and queues it. One
 * static background thread takes the texts in order and shows each in a message box. The queue and
 * the thread are static, so every instance shares them.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using GarmeVan.Core.Contracts;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Core
{
    /// <summary>Notices to the user, each in a message box that does not hold up the caller; one box at a time.</summary>
    public class SystemDialogs : ISystemDialogs
    {
        private static readonly Dictionary<DialogType, string> Texts = new Dictionary<DialogType, string>
        {
            { DialogType.BlockNotify, "This page has been blocked." },
            { DialogType.SurfAreaBlockNotify, "This page is outside the permitted surf area." },
            { DialogType.MaxWindowsDialog, "No more windows can be opened." },
            { DialogType.DownloadNotStartedDisabled, "Downloads are disabled, download of {url} canceled." },
            { DialogType.DownloadSizeNotAllowed, "Download of {size} bytes from {url} is not allowed due to download size restrictions." },
            { DialogType.DownloadNotAllowed, "Download from {url} is not allowed according to the list of allowed download urls." },
        };

        /// <summary>Boxes wait here for the one dialog thread, which shows them in turn.</summary>
        private static readonly BlockingCollection<string> Pending = new BlockingCollection<string>();
        private static Thread dialogThread;

        public void DisplayDialog(DialogType type, object parent = null, bool suppressable = false, JObject properties = null)
        {
            // A type missing from Texts throws KeyNotFoundException.
            string text = Texts[type];
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    // Each property replaces its {key} placeholder, so size "2048" turns "{size}
                    // bytes" into "2048 bytes". Placeholders with no matching property stay as
                    // written.
                    text = text.Replace("{" + property.Key + "}", (string)property.Value);
                }
            }

            // The text is queued before the thread check, so it is already waiting when a new
            // thread starts consuming.
            Pending.Add(text);
            // The lock ensures only one dialog thread is ever created, even when calls race.
            lock (Pending)
            {
                if (dialogThread == null)
                {
                    dialogThread = new Thread(() =>
                    {
                        // Blocks while the queue is empty. MessageBox.Show returns only when the
                        // box is closed, so the next text waits until then.
                        foreach (string next in Pending.GetConsumingEnumerable())
                        {
                            MessageBox.Show(next, "GarmeVan");
                        }
                    });
                    // WinForms dialogs expect a single-threaded apartment thread. Making it a
                    // background thread keeps it from holding the process open.
                    dialogThread.SetApartmentState(ApartmentState.STA);
                    dialogThread.IsBackground = true;
                    dialogThread.Start();
                }
            }
        }
    }
}
