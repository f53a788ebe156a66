/*
 * Prepares a temporary folder for one web view app run and starts the program through
 * ProgramProcess. The folder holds the pages, a copy of the kiosk configuration the caller may
 * edit, and host settings that point at that copy. The constructor returns only once the program
 * prints its ready line, and Dispose kills it and removes both the folder and the app's cache
 * folder. Type drives X11 directly for tests that must answer dialogs: it finds a top-level window
 * by title prefix and sends it synthetic key events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Tests.WebView
{
    /// <summary>
    /// Runs out/bin/GarmeVan.WebViewApp.exe as its start command does (config=base64 JSON, working dir
    /// out/bin), against the Chromium stand-in, with its own legacy host settings and cache folder.
    /// Collects the app's stdout and stderr (the stand-in logs page console output there).
    /// </summary>
    internal sealed class WebViewAppProcess : ProgramProcess
    {
        /// <summary>
        /// Each instance gets a new folder under the temp path, so repeated runs do not share pages
        /// or settings.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "GarmeVan.Tests.WebView", Guid.NewGuid().ToString("N"));
        public readonly string CachePath;

        /// <param name="pages">file name → html; the first one is the startup page.</param>
        public WebViewAppProcess(IDictionary<string, string> pages, Action<JObject, string> legacyConfig = null, JObject appConfig = null, IDictionary<string, string> environment = null)
        {
            Directory.CreateDirectory(Dir);
            foreach (var page in pages)
            {
                // $DIR in page text becomes the folder's file URI, so pages can refer to one
                // another by absolute URL.
                File.WriteAllText(Path.Combine(Dir, page.Key), page.Value.Replace("$DIR", new Uri(Dir).AbsoluteUri));
            }

            var kioskConfig = JObject.Parse(File.ReadAllText(Path.Combine(BinDir, "garmevan.config.json")));
            // The caller edits the parsed kiosk configuration in memory, given the folder path,
            // before it is written out.
            legacyConfig?.Invoke(kioskConfig, Dir);
            File.WriteAllText(Path.Combine(Dir, "garmevan.config.json"), kioskConfig.ToString());
            var hostSettings = JObject.Parse(File.ReadAllText(Path.Combine(BinDir, "GarmeVan.LegacyHost.json")));
            // The host settings are pointed at the edited configuration, and the environment
            // variable below points the program at these settings.
            hostSettings["configFile"] = Path.Combine(Dir, "garmevan.config.json");
            File.WriteAllText(Path.Combine(Dir, "GarmeVan.LegacyHost.json"), hostSettings.ToString());

            var name = Path.GetFileName(Dir);
            // The cache path uses the same folder name and the "Tests" folder given in the app
            // JSON below, so Dispose can delete this app's cache.
            CachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DRALEVIO", "GarmeVan", "cache", "apps", "Tests", name);
            var app = new JObject
            {
                ["manifest"] = new JObject { ["type"] = "web", ["startupFile"] = Path.Combine(Dir, pages.Keys.First()) },
                ["folder"] = "Tests",
                ["name"] = name,
                ["config"] = appConfig ?? new JObject()
            };
            // The start argument is base64 of the UTF-8 JSON {"app":…,"global":{}}; the startup
            // file is the first page the dictionary enumerates.
            var config = Convert.ToBase64String(Encoding.UTF8.GetBytes(new JObject { ["app"] = app, ["global"] = new JObject() }.ToString()));

            var variables = new Dictionary<string, string> { ["GARMEVAN_LEGACYHOST_SETTINGS"] = Path.Combine(Dir, "GarmeVan.LegacyHost.json") };
            // The caller's variables come after the settings variable, so an entry with the same
            // name replaces it.
            Start("GarmeVan.WebViewApp.exe", "config=" + config, variables.Concat(environment ?? new Dictionary<string, string>()));
            // Blocks until the ready line appears, or throws TimeoutException after 30 seconds.
            WaitFor("8A491A49C:ready");
        }

        /// <summary>Sends the quit command and returns the exit code.</summary>
        public int Quit(string reason = "normal")
        {
            // The quit command carries a reason word after the prefix, "normal" unless one is
            // given.
            Send("8A491A49C:quit " + reason);
            return WaitForExit();
        }

        public override void Dispose()
        {
            base.Dispose();
            // An IOException from either delete is ignored, so the second delete still runs.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
            try { Directory.Delete(CachePath, true); } catch (IOException) { }
        }

        /// <summary>
        /// Types into the top-level X window whose title starts with titlePrefix (waits for it):
        /// lower-case letters and digits, '\t' Tab, '\n' Return, '\x1b' Escape; no keys: just waits for the window.
        /// </summary>
        public static string Type(string titlePrefix, string keys, int seconds = 20)
        {
            // A null display name opens the display named by the DISPLAY environment variable.
            var display = XOpenDisplay(null);
            try
            {
                var end = DateTime.UtcNow.AddSeconds(seconds);
                string title = null;
                IntPtr window = IntPtr.Zero;
                // Polls every 100 ms until a matching window appears or the deadline passes.
                while (window == IntPtr.Zero)
                {
                    window = FindWindow(display, titlePrefix, out title);
                    if (window == IntPtr.Zero)
                    {
                        if (DateTime.UtcNow > end)
                        {
                            throw new TimeoutException("No window '" + titlePrefix + "'");
                        }
                        Thread.Sleep(100);
                    }
                }
                Thread.Sleep(300); // let the dialog take the focus
                foreach (var key in keys)
                {
                    // Return, Tab and Escape map to their X keysyms; other characters are passed
                    // unchanged, which works for lower-case letters and digits because their
                    // keysyms equal their character codes.
                    var keysym = key == '\n' ? 0xff0d : key == '\t' ? 0xff09 : key == '\x1b' ? 0xff1b : key;
                    foreach (var type in new[] { 2, 3 }) // KeyPress, KeyRelease
                    {
                        var e = new XKeyEvent
                        {
                            type = type, send_event = 1, display = display, window = window, root = XDefaultRootWindow(display),
                            keycode = XKeysymToKeycode(display, (IntPtr)keysym), same_screen = 1
                        };
                        // Propagation is on, and the event mask is KeyPressMask for a press and
                        // KeyReleaseMask for a release.
                        XSendEvent(display, window, 1, (IntPtr)(type == 2 ? 1 : 2), ref e);
                    }
                    // Flushing sends the queued pair at once, and the pause gives the window time
                    // to handle each key.
                    XFlush(display);
                    Thread.Sleep(50);
                }
                // the keys close the dialog
                for (var i = 0; i < 100 && keys.Length > 0 && FindWindow(display, titlePrefix, out _) == window; i++)
                {
                    // Waits at most 100 × 50 ms, about five seconds, for the window to go away,
                    // and only when keys were sent; with no keys the title is returned as soon as
                    // the window exists.
                    Thread.Sleep(50);
                }
                return title;
            }
            finally
            {
                XCloseDisplay(display);
            }
        }

        private static IntPtr FindWindow(IntPtr display, string titlePrefix, out string title)
        {
            // Lists only the direct children of the root window, so only top-level windows are
            // searched.
            XQueryTree(display, XDefaultRootWindow(display), out _, out _, out var children, out var count);
            for (var i = 0; i < count; i++)
            {
                // The children come back as an array of window ids, read one pointer at a time.
                var child = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                // Windows without a name are skipped, and the first whose name starts with the
                // prefix is returned.
                if (XFetchName(display, child, out var name) != 0 && name != IntPtr.Zero && Marshal.PtrToStringAnsi(name).StartsWith(titlePrefix))
                {
                    title = Marshal.PtrToStringAnsi(name);
                    return child;
                }
            }
            title = null;
            return IntPtr.Zero;
        }

        /// <summary>
        /// A size of 192 bytes matches Xlib's XEvent union on 64-bit systems, so XSendEvent can
        /// read a whole event from this struct; the fields follow XKeyEvent's order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 192)]
        private struct XKeyEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display, window, root, subwindow, time;
            public int x, y, x_root, y_root;
            public uint state, keycode;
            public int same_screen;
        }

        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
        [DllImport("libX11.so.6")] private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, int propagate, IntPtr mask, ref XKeyEvent e);
        [DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);
    }
}
