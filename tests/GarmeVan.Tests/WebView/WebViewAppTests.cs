/*
 * Runs end-to-end tests of the web view app. Each test builds its pages with Page, can change the
 * config or environment through WebViewAppProcess, and then drives the running process. Send posts
 * command messages, WaitFor blocks until a matching output line appears, Type answers the dialog
 * whose title it names, and Quit ends the run and returns a number that the test asserts on. Tests
 * that need a real network peer start an HttpListener or a node or openssl process through Run,
 * and stop it in a finally block, so it is cleaned up even when an assertion fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarmeVan.Tests.WebView
{
    /// <summary>The WebViewApp's jobs, each through its start command against the Chromium stand-in.</summary>
    public class WebViewAppTests
    {
        /// <summary>
        /// Returns a fresh dictionary whose only entry is main.html, with the given title and the
        /// script inlined verbatim. Callers add sibling pages such as other.html to it. The default
        /// title "Main" is what the title-logging tests expect from the main view.
        /// </summary>
        private static Dictionary<string, string> Page(string script, string title = "Main") =>
            new Dictionary<string, string> { ["main.html"] = "<html><head><title>" + title + "</title></head><body><script>" + script + "</script></body></html>" };

        [Fact]
        public void StartsPingsAndQuitsClearingTheCacheByTheLegacyConfig()
        {
            // The using block disposes the process even when an assertion throws. The page logs
            // its title so that the first wait proves main.html ran.
            using (var app = new WebViewAppProcess(Page("console.log('loaded ' + document.title);")))
            {
                app.WaitFor("page: loaded Main");
                // A ping is answered with a pong carrying the same prefix, which shows the command
                // channel is live before the cache is seeded.
                app.Send("8A491A49C:ping");
                app.WaitFor("8A491A49C:pong");
                // Seeds a Local Storage folder with a file, plus a Cookies file, so the assertions
                // after the quit can show that the logout removed them.
                Directory.CreateDirectory(Path.Combine(app.CachePath, "Local Storage"));
                File.WriteAllText(Path.Combine(app.CachePath, "Local Storage", "x.localstorage"), "x");
                File.WriteAllText(Path.Combine(app.CachePath, "Cookies"), "x");

                // A logout quit is expected to return 1, while the screensaver and plain quits in
                // the other tests return 0.
                Assert.Equal(1, app.Quit("logout"));
                app.WaitFor("8A491A49C:shutdown");
                Assert.False(Directory.Exists(Path.Combine(app.CachePath, "Local Storage")));
                Assert.False(File.Exists(Path.Combine(app.CachePath, "Cookies")));
                // webSql, indexedDB, localStorage, tempFiles (and with it authentication), cookies
                Assert.Equal("63", File.ReadAllText(Path.Combine(app.CachePath, "success.txt")));
            }
        }

        /// <summary>
        /// Shows that cache clearing follows the logout settings and that a screensaver quit only
        /// clears when configured to.
        /// </summary>
        [Fact]
        public void KeepsTheCacheOnAScreensaverQuitUnlessConfiguredOtherwise()
        {
            // The callback edits the loaded config JObject before the app starts. Here it turns
            // off the logout on screensaver, clears only localStorage, and keeps cookies.
            using (var app = new WebViewAppProcess(Page(""), (config, dir) =>
            {
                config["screensaver"]["onScreensaverActivate"]["logout"] = false;
                config["logout"]["clearCache"] = new JObject { ["webSql"] = false, ["indexedDB"] = false, ["localStorage"] = true, ["applicationCache"] = false, ["tempFiles"] = false, ["certificates"] = false };
                config["logout"]["clearCookies"] = false;
            }))
            {
                Directory.CreateDirectory(Path.Combine(app.CachePath, "Local Storage"));
                // Only Local Storage exists in the cache, and it must survive the screensaver
                // quit.
                Assert.Equal(0, app.Quit("screensaver"));
                Assert.True(Directory.Exists(Path.Combine(app.CachePath, "Local Storage")));
                Assert.Equal("2", File.ReadAllText(Path.Combine(app.CachePath, "success.txt")));
            }
        }

        [Fact]
        public void NavigatesAndExecutesScriptsInAllViewsOrInOne()
        {
            // The main page creates a second view, logs its id, and navigates it to other.html.
            // The expected "created 1" shows the first created view gets id 1, next to the main
            // view 0.
            var pages = Page("_garmeVan.call('system.ui.views.web.create', ['second', -1]).then(function (id) {" +
                             " console.log('created ' + id); return _garmeVan.call('system.ui.views.web.navigate', [id, '$DIR/other.html', true]); });");
            pages["other.html"] = "<html><head><title>Other</title></head><body><script>console.log('other loaded');</script></body></html>";
            using (var app = new WebViewAppProcess(pages))
            {
                app.WaitFor("page: created 1");
                app.WaitFor("page: other loaded");
                // A script message with no ViewId runs in every view, so both titles must be
                // logged.
                app.Send("EB03C5127:console.log('all: ' + document.title)");
                app.WaitFor("page: all: Main");
                app.WaitFor("page: all: Other");
                // With ViewId:1 the script runs only in the created view. The later DoesNotContain
                // check proves that the main view never ran it.
                app.Send("EB03C5127:ViewId:1:console.log('one: ' + document.title)");
                app.WaitFor("page: one: Other");
                // A navigate command moves the main view to other.html. The script sent next to
                // view 0 waits 1000 ms before logging, so it reads the title after the load, and
                // "main: Other" confirms both steps reached the main view.
                app.Send("8A491A49C:navigate file://" + app.Dir + "/other.html");
                app.Send("EB03C5127:ViewId:0:setTimeout(function () { console.log('main: ' + document.title); }, 1000)");
                app.WaitFor("page: main: Other");
                Assert.DoesNotContain("one: Main", app.Output);
                Assert.Equal(0, app.Quit());
            }
        }

        [Fact]
        public void CreatesWebViewsFromScriptWithEventsPropertiesPopupsAndPrinting()
        {
            // web prefixes the method name with the view namespace. on registers fn as a callback
            // and passes its id followed by the view id. All three listeners and the 1.5 zoom are
            // set before the navigate, so the page-finished, print and popup events of that load
            // are caught. The one-second pause lets the child finish before its URL, title and
            // zoom are read back.
            var pages = Page(@"
                function web(m, p) { return _garmeVan.call('system.ui.views.web.' + m, p); }
                function on(m, id, fn) { return web(m, [_garmeVan.registerCallback(fn), id]); }
                web('create', ['child', -1]).then(function (id) {
                  return Promise.all([
                    on('registerPageFinishedListener', id, function (u, main) { console.log('finished ' + u); }),
                    on('registerPrintRequestListener', id, function (job, pdf) { console.log('print ' + job + ' ' + pdf); }),
                    on('registerPopupViewCreatedListener', id, function (popupId, url) { console.log('popup ' + popupId + ' ' + url); }),
                    web('setZoom', [id, 1.5])
                  ]).then(function () { return web('navigate', [id, '$DIR/child.html', true]); })
                    .then(function () { return new Promise(function (r) { setTimeout(r, 1000); }); })
                    .then(function () { return Promise.all([web('getUrl', [id]), web('getPageTitle', [id]), web('getZoom', [id])]); })
                    .then(function (v) { console.log('props ' + JSON.stringify(v)); return web('print', [id, 'job1']); })
                    .then(function () { return _garmeVan.call('system.view.setPosition', [id, -8, -8, false]); }) // a maximized window's corner
                    .then(function () { return Promise.all([web('getScreenNumber', [id]), web('getIsMainScreen', [id])]); })
                    .then(function (v) { console.log('screen ' + JSON.stringify(v)); });
                });");
            // The child page calls print() and opens a popup as soon as it loads. These feed the
            // print and popup listeners registered by the main page.
            pages["child.html"] = "<html><head><title>Child</title></head><body><script>print(); open('popup.html', 'p', 'width=300,height=200');</script></body></html>";
            pages["popup.html"] = "<html><head><title>Popup</title></head><body><script>console.log('popup loaded');</script></body></html>";
            using (var app = new WebViewAppProcess(pages))
            {
                app.WaitFor("page: finished " + new System.Uri(app.Dir).AbsoluteUri + "/child.html");
                app.WaitFor("page: print Child false");
                // The popup is expected to get id 2, after the main view 0 and the child 1.
                app.WaitFor("page: popup 2 " + new System.Uri(app.Dir).AbsoluteUri + "/popup.html");
                app.WaitFor("page: popup loaded");
                // The read-back values are the child URL, its title "Child", and the 1.5 zoom set
                // before navigating.
                app.WaitFor("page: props [\"" + new System.Uri(app.Dir).AbsoluteUri + "/child.html\",\"Child\",1.5]");
                app.WaitFor("page: print job1 false");
                // The window is moved to -8,-8 before the screen query, and [-1,false] is the pair
                // expected back for that corner.
                app.WaitFor("page: screen [-1,false]");
                Assert.Equal(0, app.Quit());
            }
        }

        [Fact]
        public void CountsPopupsAgainstTheWindowLimit()
        {
            // canOpen asks whether one more browsable view may open and logs the answer. It runs
            // once after each of the two window.open calls.
            var pages = Page("function canOpen() { return _garmeVan.call('system.ui.views.web.canOpenBrowsableWebView', [true]).then(function (r) { console.log('can open ' + r); }); }" +
                             " open('popup.html').then(canOpen).then(function () { return open('popup.html'); }).then(canOpen);");
            pages["popup.html"] = "<html><head><title>Popup</title></head></html>";
            // The config limits the app to 3 windows.
            using (var app = new WebViewAppProcess(pages, (config, dir) => config["dialogs"]["maxAllowedWindows"] = 3))
            {
                // the main view and one popup leave room for one more window, the second popup reaches the limit
                app.WaitFor("page: can open true");
                app.WaitFor("page: can open false");
                // Enter dismisses the message box that the refused open raises.
                WebViewAppProcess.Type("GarmeVan", "\n"); // no more windows can be opened
                Assert.Equal(0, app.Quit());
            }
        }

        [Fact]
        public void TellsScriptsThePagesIcons()
        {
            // The id of the created view is kept in the global child so that later scripts in the
            // main view can reach it. The favicon listener is registered before navigating, so
            // a.html's icon is reported.
            var pages = Page("var child; _garmeVan.call('system.ui.views.web.create', ['child', -1]).then(function (id) { child = id;" +
                             " return _garmeVan.call('system.ui.views.web.registerPageFaviconChangeListener', [_garmeVan.registerCallback(function (icon) { console.log('icon ' + icon); }), id]); })" +
                             ".then(function () { return _garmeVan.call('system.ui.views.web.navigate', [child, '$DIR/a.html', true]); });");
            pages["a.html"] = "<html><head><link rel=\"icon\" href=\"a.png\"></head></html>";
            // b.html declares its icon with single quotes, href before rel, and rel "shortcut
            // icon", unlike the link in a.html.
            pages["b.html"] = "<html><head><link href='b.ico' rel='shortcut icon'></head></html>";
            using (var app = new WebViewAppProcess(pages))
            {
                var dir = new System.Uri(app.Dir).AbsoluteUri;
                app.WaitFor("page: icon " + dir + "/a.png");
                // The script runs in view 0, where child is defined. It logs the icons the child
                // holds now (a.png) and only then navigates the child to b.html, so the listener
                // reports b.ico afterwards.
                app.Send("EB03C5127:ViewId:0:_garmeVan.call('system.ui.views.web.getPageFavIcons', [child]).then(function (icons) { console.log('icons ' + icons);" +
                         " return _garmeVan.call('system.ui.views.web.navigate', [child, '" + dir + "/b.html', true]); })");
                app.WaitFor("page: icons " + dir + "/a.png");
                app.WaitFor("page: icon " + dir + "/b.ico");
                Assert.Equal(0, app.Quit());
            }
        }

        [Fact]
        public void ShowsTheJavaScriptQuotaAndSearchDialogsInTheStringTablesWords()
        {
            // Each dialog is chained after the previous one resolves, so the Type calls below
            // answer them in order. The quota request asks for 5368709120 bytes (5 × 2^30, 5 GiB).
            // Its callback opens a second alert that is left open for the navigation below.
            var pages = Page(@"
                alert('hello').then(function () { console.log('alert done'); return confirm('sure?'); })
                  .then(function (r) { console.log('confirm ' + r); return prompt('name?', 'abc'); })
                  .then(function (r) { console.log('prompt ' + r);
                    navigator.webkitPersistentStorage.requestQuota(5368709120, function (b) { console.log('quota granted ' + b);
                      alert('leave?').then(function () { console.log('alert dismissed'); });
                    });
                  });");
            pages["other.html"] = "<html><head><title>Other</title></head><body><script>console.log('other loaded');</script></body></html>";
            using (var app = new WebViewAppProcess(pages))
            {
                // The alert's text is expected to name the page's file URL, and Enter closes it.
                Assert.Equal("Message from " + new System.Uri(app.Dir).AbsoluteUri + "/main.html", WebViewAppProcess.Type("Message from", "\n"));
                app.WaitFor("page: alert done");
                // Escape cancels the confirm, which resolves to false. Enter on the prompt accepts
                // its default "abc".
                WebViewAppProcess.Type("Question from", "\x1b");
                app.WaitFor("page: confirm false");
                WebViewAppProcess.Type("Input for", "\n");
                app.WaitFor("page: prompt abc");
                WebViewAppProcess.Type("Storage request", "\n");
                app.WaitFor("page: quota granted 5368709120");
                // leaving the page dismisses its open dialog (cancelRequest)
                WebViewAppProcess.Type("Message from", "");
                app.Send("8A491A49C:navigate " + new System.Uri(app.Dir).AbsoluteUri + "/other.html");
                app.WaitFor("page: alert dismissed");
                app.WaitFor("page: other loaded");

                app.Send("EB03C5127:_garmeVan.call('system.ui.views.web.displaySearchDialog', [0])");
                // Types the term, presses Enter to search, then Escape to close the dialog. The
                // expected search and stopSearch lines have no "page: " prefix because they are
                // not console output of a page.
                WebViewAppProcess.Type("Find in page", "term\n\x1b");
                app.WaitFor("search [ 'term', false, true ]");
                app.WaitFor("stopSearch");

                // the page's find() (Ctrl+F) opens it too; neither an open search dialog nor the close button of full-screen mode keeps the app from quitting
                app.Send("EB03C5127:find(); document.documentElement.requestFullscreen();" +
                         " setTimeout(function () { console.log('fullscreen'); }, 500)");
                // Only waits for the find dialog to appear and leaves it open. The logged
                // "fullscreen" marks that the full-screen request ran before the quit is asserted.
                WebViewAppProcess.Type("Find in page", "");
                app.WaitFor("page: fullscreen");
                Assert.Equal(0, app.Quit());
            }
        }

        [Fact]
        public void ChecksThePagesRequestsAndAnswersItsUploads()
        {
            var pages = Page("_garmeVan.call('system.ui.views.web.setUrlWhitelistFilters', [0, ['file://*/main.html', 'file://*/data.txt']])" +
                             ".then(function () { return fetch('data.txt'); }).then(function (r) { return r.text(); }).then(function (t) { console.log('fetched ' + t); })" +
                             ".then(function () { return fetch('other.txt'); }).catch(function (e) { console.log('other.txt ' + e.message); })" +
                             ".then(function () { return fetch('data.txt', { file: document.URL.slice(7).replace('main.html', 'data.txt') }); })" +
                             ".then(function (r) { console.log('uploaded ' + r.status); }, function (e) { console.log('upload ' + e.message); });");
            pages["data.txt"] = "data";
            pages["other.txt"] = "other";
            using (var app = new WebViewAppProcess(pages))
            {
                app.WaitFor("page: fetched data");
                app.WaitFor("page: other.txt Failed to fetch");
                app.WaitFor("page: uploaded 200");
                Assert.Equal(0, app.Quit());
            }
        }

        [Fact]
        public void CopiesImagesReportsEditableFocusAndGivesTheErrorPageItsTexts()
        {
            // Focusing and blurring a created input logs the result of the focus call, expected as
            // null. The script then asks view 0 to show the error page for an unreachable URL with
            // error code -105.
            using (var app = new WebViewAppProcess(Page("var input = document.createElement('input');" +
                                                        " input.focus().then(function (r) { console.log('focus ' + r); return input.blur(); })" +
                                                        ".then(function () { return _garmeVan.call('system.ui.views.web.displayError', [0, 'http://unreachable.test/', -105]); });")))
            {
                app.WaitFor("page: focus null");
                // The error page text is built from the string table's title and message, with the
                // URL and code filled in.
                app.WaitFor("error page: Page not available - The page http://unreachable.test/ could not be loaded (error -105).");

                // Writes a small image file next to the pages for copyImage to read.
                File.WriteAllBytes(Path.Combine(app.Dir, "pic.png"), System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
                app.Send("EB03C5127:copyImage('pic.png').then(function () { console.log('copied'); })");
                // WaitFor returns the whole matching line. The part after "copying image " is the
                // path of the copy the app makes.
                var line = app.WaitFor("copying image ");
                var copy = line.Substring(line.IndexOf("copying image ") + "copying image ".Length);
                app.WaitFor("page: copied");
                // Polls up to 100 times at 100 ms, about 10 s in all, for the copy to be deleted
                // after the clipboard step, then requires it gone.
                for (var i = 0; i < 100 && File.Exists(copy); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.False(File.Exists(copy));
                // A ping after the copy shows the app still answers commands.
                app.Send("8A491A49C:ping");
                app.WaitFor("8A491A49C:pong");
                Assert.Equal(0, app.Quit());
            }
        }

        [Fact]
        public void AsksForCredentialsKeepsThemCipheredAndDownloadsAttachments()
        {
            var port = ProgramProcess.FreePort();
            // A GUID in "N" format (32 hex digits, no hyphens) keeps the download name unique to
            // this run, so an older file cannot satisfy the wait below.
            var downloadName = "GarmeVan.Tests." + System.Guid.NewGuid().ToString("N") + ".bin";
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The background thread serves one request per loop. Closing the listener in finally
            // makes GetContext throw one of the two caught exceptions, which ends the thread.
            // IsBackground keeps the thread from holding the test process open.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (System.ObjectDisposedException) { return; }
                    var body = "<html><head><title>Secret</title></head><body><script>console.log('got ' + document.URL);</script></body></html>";
                    // /file skips the credential check and is sent as an attachment under the
                    // unique name.
                    if (context.Request.Url.AbsolutePath == "/file")
                    {
                        context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + downloadName + "\"");
                        body = "downloaded data";
                    }
                    else if (context.Request.Headers["Authorization"] != "Basic " + System.Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pw")))
                    {
                        context.Response.StatusCode = 401;
                        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
                    }
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            // Where the downloaded attachment is expected to land, under the common application
            // data folder. It is deleted in finally.
            var downloaded = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "DRALEVIO", "GarmeVan", "cache", "downloads", downloadName);
            try
            {
                using (var app = new WebViewAppProcess(Page("")))
                {
                    var server = "http://127.0.0.1:" + port;
                    app.Send("8A491A49C:navigate " + server + "/a");
                    // Tab moves from the user field to the password field, and Enter submits. The
                    // dialog text returned by Type must start with its title.
                    Assert.StartsWith("Authentication required", WebViewAppProcess.Type("Authentication required", "user\tpw\n"));
                    app.WaitFor("page: got " + server + "/a");
                    // the second time the dialog holds the stored (ciphered) credentials
                    app.Send("8A491A49C:navigate " + server + "/b");
                    WebViewAppProcess.Type("Authentication required", "\n");
                    app.WaitFor("page: got " + server + "/b");

                    app.Send("8A491A49C:navigate " + server + "/file");
                    // Polls up to 10 s for the downloaded file before its contents are compared.
                    for (var i = 0; i < 100 && !File.Exists(downloaded); i++)
                    {
                        Thread.Sleep(100);
                    }
                    Assert.Equal("downloaded data", File.ReadAllText(downloaded));
                    Assert.Equal(0, app.Quit());
                }
            }
            finally
            {
                // Closing the listener stops the serving thread. File.Delete does not throw when
                // the download never appeared.
                listener.Close();
                File.Delete(downloaded);
            }
        }

        [Fact]
        public void KeepsToTheUrlWhitelistSurfAreaAndSchemes()
        {
            // The view filter allows main.html, allowed.html, outside.html and any ftp URL, but
            // blocked.html is not on it.
            var pages = Page("_garmeVan.call('system.ui.views.web.setUrlWhitelistFilters', [0, ['file://*/main.html', 'file://*/allowed.html', 'file://*/outside.html', 'ftp://*']])" +
                             ".then(function () { console.log('restricted'); });");
            foreach (var name in new[] { "blocked", "outside", "allowed" })
            {
                pages[name + ".html"] = "<html><head><title>" + name + "</title></head><body><script>console.log('" + name + " loaded');</script></body></html>";
            }
            // the main view takes its filter level from the surf area; the surf checks see file URLs as file://path
            using (var app = new WebViewAppProcess(pages, (config, dir) =>
                config["surfArea"]["allowedUrls"] = new JArray("file://" + dir.TrimStart('/') + "/main.html", "file://" + dir.TrimStart('/') + "/allowed.html")))
            {
                app.WaitFor("page: restricted");
                var dir = new System.Uri(app.Dir).AbsoluteUri;
                // The blocked navigation must leave the main view on main.html. The delayed title
                // log confirms "Main" after one second.
                app.Send("8A491A49C:navigate " + dir + "/blocked.html");
                app.Send("EB03C5127:setTimeout(function () { console.log('title ' + document.title); }, 1000)");
                app.WaitFor("page: title Main");
                // The ftp URL passes the filter but is refused by scheme, and the message box is
                // closed with Enter. outside.html is refused in the same way because it is outside
                // the surf area.
                app.Send("8A491A49C:navigate ftp://127.0.0.1/x");
                WebViewAppProcess.Type("GarmeVan", "\n"); // scheme blocked
                app.Send("8A491A49C:navigate " + dir + "/outside.html");
                WebViewAppProcess.Type("GarmeVan", "\n"); // outside the surf area
                app.Send("8A491A49C:navigate " + dir + "/allowed.html");
                app.WaitFor("page: allowed loaded");
                // Neither refused page may have run its script.
                Assert.DoesNotContain("blocked loaded", app.Output);
                Assert.DoesNotContain("outside loaded", app.Output);
                Assert.Equal(0, app.Quit());
            }
        }

        [Fact]
        public void TellsThePagesTheDevicesPosition()
        {
            // allowGeoLocationRequests lets the page ask for its position. The environment
            // variable gives latitude, longitude and accuracy, in that order, as the expected log
            // line shows.
            using (var app = new WebViewAppProcess(Page("navigator.geolocation.getCurrentPosition(function (p) {" +
                                                        " console.log('at ' + p.coords.latitude + ' ' + p.coords.longitude + ' ' + p.coords.accuracy); });"),
                appConfig: new JObject { ["allowGeoLocationRequests"] = true },
                environment: new Dictionary<string, string> { ["GARMEVAN_GEOLOCATION"] = "47.5,8.25,12" }))
            {
                app.WaitFor("page: at 47.5 8.25 12");
                Assert.Equal(0, app.Quit());
            }
        }

        [Fact]
        public void ShowsTheOnScreenKeyboardWhileAnEditableFieldHasTheFocus()
        {
            // The visibility listener is registered before the input is focused and blurred, so it
            // reports first true, then false.
            using (var app = new WebViewAppProcess(Page("_garmeVan.call('system.windows.skLegacy.onScreenKeyboard.onVisibilityChange', [function (v) { console.log('keyboard ' + v); }])" +
                                                        ".then(function () { var input = document.createElement('input'); return input.focus().then(function () { return input.blur(); }); });")))
            {
                app.WaitFor("page: keyboard true");
                app.WaitFor("page: keyboard false");
                Assert.Equal(0, app.Quit());
            }
        }

        [Fact]
        public void AsksBeforeLoadingPagesWithCertificateErrors()
        {
            var port = ProgramProcess.FreePort();
            // A unique folder under the temp path holds the generated key and certificate. It is
            // deleted with its contents in finally.
            var dir = Path.Combine(Path.GetTempPath(), "GarmeVan.Tests.WebView", System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Creates a self-signed certificate for CN localhost with an unencrypted key, valid
            // for one day. WaitForExit makes sure both files exist before node reads them.
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /CN=localhost", dir).WaitForExit();
            // The HTTPS server answers every request with a page that logs 1 + 1. The "page: 2"
            // waits therefore show that the page really loaded.
            var server = Run("node", "-e \"require('https').createServer({ key: require('fs').readFileSync('key.pem'), cert: require('fs').readFileSync('cert.pem') }," +
                                     " (q, s) => s.end('<title>Tls</title><script>console.log(1 + 1)</script>')).listen(" + port + ", '127.0.0.1')\"", dir);
            try
            {
                var pages = Page("");
                pages["other.html"] = "<html><head><title>Other</title></head><body><script>console.log('other loaded');</script></body></html>";
                using (var app = new WebViewAppProcess(pages))
                {
                    app.Send("8A491A49C:navigate https://127.0.0.1:" + port + "/");
                    // Tab moves the focus to "Continue anyway", and space presses it.
                    WebViewAppProcess.Type("Certificate error", "\t "); // to "Continue anyway", press it
                    app.WaitFor("page: 2");
                    // leaving the page while it asks again dismisses the question (cancelRequest)
                    app.Send("8A491A49C:navigate https://127.0.0.1:" + port + "/");
                    // Waits for the repeated question without answering. The navigation that
                    // follows is then expected to dismiss it.
                    WebViewAppProcess.Type("Certificate error", "");
                    app.Send("8A491A49C:navigate " + new System.Uri(app.Dir).AbsoluteUri + "/other.html");
                    app.WaitFor("page: other loaded");
                    Assert.Equal(0, app.Quit());
                }
                // A second run with ignoreCertificateErrors set loads the same server with no
                // dialog to answer.
                using (var app = new WebViewAppProcess(Page(""), (config, _) => config["system"]["ignoreCertificateErrors"] = true))
                {
                    app.Send("8A491A49C:navigate https://127.0.0.1:" + port + "/");
                    app.WaitFor("page: 2");
                    Assert.Equal(0, app.Quit());
                }
            }
            finally
            {
                // Kills the node server whether or not the assertions passed.
                server.Kill();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CancelsADownloadFromItsNewDownloadListener()
        {
            var port = ProgramProcess.FreePort();
            // The server answers every request with 8 << 20 = 8,388,608 zero bytes as an
            // attachment named GarmeVan.Tests.big.bin.
            var server = Run("node", "-e \"require('http').createServer((q, s) => { s.setHeader('Content-Disposition', 'attachment; filename=GarmeVan.Tests.big.bin');" +
                                     " s.end(Buffer.alloc(8 << 20)); }).listen(" + port + ", '127.0.0.1')\"", Path.GetTempPath());
            try
            {
                // The new-download listener cancels each download by its id as soon as it is
                // announced. The status listener logs every change, and "listening" is logged once
                // that listener is registered.
                using (var app = new WebViewAppProcess(Page(@"
                    function download(m, p) { return _garmeVan.call('system.network.fileDownload.' + m, p); }
                    download('registerNewDownloadListener', [_garmeVan.registerCallback(function (d) { download('cancelDownload', [d.id]); })]);
                    download('registerStatusChangedListener', [_garmeVan.registerCallback(function (d) { console.log('status ' + d.status); })])
                      .then(function () { console.log('listening'); });")))
                {
                    app.WaitFor("page: listening");
                    app.Send("8A491A49C:navigate http://127.0.0.1:" + port + "/");
                    // The test waits for a status change reporting 2 after the navigation starts
                    // the download.
                    app.WaitFor("page: status 2");
                    Assert.Equal(0, app.Quit());
                }
            }
            finally
            {
                server.Kill();
            }
        }

        /// <summary>
        /// Starts a helper process directly rather than through the shell, which redirection
        /// requires. Standard error is redirected, and the process runs in the given working
        /// directory.
        /// </summary>
        private static System.Diagnostics.Process Run(string file, string arguments, string directory) =>
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file, arguments) { WorkingDirectory = directory, UseShellExecute = false, RedirectStandardError = true });
    }
}
