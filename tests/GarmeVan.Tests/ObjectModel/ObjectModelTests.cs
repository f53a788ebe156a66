/*
 * Tests the JavaScript object model two ways. In process, JSON-RPC requests go through a shared
 * node engine's dispatcher, and the callbacks the objects raise come back as node output lines.
 * Out of process, the NodeJSApp program runs a script and talks over stdin and stdout. The
 * in-process tests share one lazily built engine and its line queue, so a callback one test leaves
 * unread would be taken by the next Next() call. Call always sends request id 1 and returns the
 * parsed reply.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using GarmeVan.Base;
using GarmeVan.Core.Contracts;
using GarmeVan.NodeJSApp;
using GarmeVan.ObjectModelJSEngine.Contracts;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarmeVan.Tests.ObjectModel
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so module and Core setup in these
    /// classes does not overlap.
    /// </summary>
    [Collection("CoreServices")]
    public class ObjectModelTests
    {
        /// <summary>
        /// Base directory of the test run; scripts, text files and screenshots are written here and
        /// looked up from here.
        /// </summary>
        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Upper bound for each wait on a node line, so a missing line fails the assertion after
        /// ten seconds instead of hanging.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        // One node engine for the in-process tests; its script echoes every callback as "CB:[id,args…]".
        static readonly Lazy<(IObjectModelJSEngine engine, BlockingCollection<string> lines)> Engine = new Lazy<(IObjectModelJSEngine, BlockingCollection<string>)>(() =>
        {
            // The modules Objects, ObjectModelJSEngine and WebView fill the first container made in
            // the process; a child with its own Core services keeps this engine's node process apart.
            Modules.InitializeModules(NodeJSAppModule.ModuleTypes);
            var container = GarmeVan.WebView.Module.Container.CreateChildContainer();
            GarmeVan.Core.Module.Create(container).Initialize();
            // The app id set here is what system.current.id answers in the theory below ("app7").
            container.Resolve<IAppInfo>().Id = "app7";
            var script = Path.Combine(Dir, "objectModelEcho.js");
            // The script replaces the _garmeVan object's objectModelCallback hook, so a callback
            // with id 11 and arguments null and "hi €" prints CB:[11,null,"hi €"].
            File.WriteAllText(script, "var gv = require('garmeVan:garmeVan/objectModel')._garmeVan;\n" +
                "gv.objectModelCallback = function () { console.log('CB:' + JSON.stringify([].slice.call(arguments))); };\n");
            var engine = container.Resolve<IObjectModelNodeJSFactory>().Create(script, 1007, false, 0, "", code => { });
            var lines = new BlockingCollection<string>();
            // Each message the node process reports, the CB lines included, is queued in arrival
            // order for the tests to take.
            container.Resolve<INodeJSProcess>().MessageReceived += lines.Add;
            return (engine, lines);
        });

        /// <summary>
        /// Puts method and params into a JSON-RPC request with id 1 and parses the engine's
        /// synchronous reply; parameters must already be JSON text, e.g. "[\"t.a\"]".
        /// </summary>
        static JObject Call(string method, string parameters) =>
            JObject.Parse(Engine.Value.engine.HandleRpcCall("{\"method\":\"" + method + "\",\"params\":" + parameters + ",\"id\":1}"));

        [Theory]
        [InlineData("system.io.fileSystem.Exists", "[\"objectModelEcho.js\"]", "true")]
        [InlineData("system.environment.getVariable", "[\"isRootApp\"]", "\"False\"")]
        [InlineData("system.environment.getVariable", "[\"chromiumVersion\"]", "\"1.0.0-stand-in\"")]
        [InlineData("system.language.getString", "[\"no such id\"]", "null")]
        [InlineData("system.version.majorVersion", "[]", "1")]
        [InlineData("system.security.runningAsLimitedUser", "[]", "false")]
        [InlineData("system.system.logoff", "[]", "null")]
        [InlineData("system.log.warn", "[\"test\",0,\"warned\"]", "null")]
        [InlineData("system.current.id", "[]", "\"app7\"")]
        [InlineData("system.config.getConfigPath", "[]", "*garmevan.config.json")]
        [InlineData("system.screens.GetScreens", "[]", "*\"isPrimary\":true")]
        [InlineData("system.activityTracker.isUserActive", "[]", "true")]
        [InlineData("system.uniqueID.next", "[]", "*")]
        [InlineData("system.siteRemote.registration.getConnectionInfo", "[]", "{\"server\":\"127.0.0.1\",\"port\":8443}")]
        [InlineData("system.network.fileDownload.getDownloads", "[]", "[]")]
        [InlineData("system.network.fileDownload.cancelDownload", "[3]", "null")]
        [InlineData("system.garmeVan.registerQuitListener", "[4]", "null")]
        [InlineData("system.windows.skLegacy.urls.getUrlByName", "[\"StartPage\"]", "\"about:blank\"")]
        [InlineData("system.windows.skLegacy.workarea.workArea", "[]", "*\"right\":")]
        [InlineData("system.windows.skLegacy.screenSaver.isScreenSaverRunning", "[]", "false")]
        [InlineData("system.windows.skLegacy.siteCash.isEnabled", "[]", "false")]
        [InlineData("system.surfTime.isEnabled", "[]", "false")]
        [InlineData("system.windows.skLegacy.printer.getManagedPrinterCount", "[]", "0")]
        [InlineData("system.windows.skLegacy.devices.sendData", "[\"dev\",\"x\"]", "null")]
        [InlineData("system.windows.skLegacy.siteSkin.getTaskbarVisible", "[]", "true")]
        [InlineData("system.windows.skLegacy.externalApps.tryRunLegacy", "[\"x\",false]", "false")]
        [InlineData("system.windows.skLegacy.skLegacyBrowserWindow.create", "[0,0,10,10,\"about:blank\"]", "true")]
        [InlineData("system.windows.skLegacy.skLegacyTraywindowInfo.visible", "[]", "true")]
        [InlineData("system.windows.skLegacy.skLegacy.garmeVanDirectory", "[]", "*/")]
        [InlineData("system.fileIcon.getUrl", "[\".txt\",true]", "*data:image/png;base64,")]
        [InlineData("system.fileModule.getAssociatedExecutable", "[\"x.unknown\"]", "null")]
        [InlineData("system.view.current", "[]", "0")]
        [InlineData("system.ui.views.web.canOpenBrowsableWebView", "[false]", "true")]
        [InlineData("system.invoke.invokeCallbacks", "[5,[1],[]]", "null")]
        [InlineData("system.printing.printing.print", "[]", "error")]
        public void Objects_AnswerThroughTheEnginesDispatcher(string method, string parameters, string expected)
        {
            // Each case names an object path and its JSON parameters, and gives the compact JSON
            // of the expected result.
            var reply = Call(method, parameters);
            // "error" cases only check that the reply carries an error object, whatever it
            // contains.
            if (expected == "error")
            {
                Assert.Equal(JTokenType.Object, reply["error"].Type);
                return;
            }
            // Every other case first requires a null error; the whole reply is the failure
            // message, so the server's error text is shown.
            Assert.True(reply["error"].Type == JTokenType.Null, reply.ToString());
            var result = reply["result"].ToString(Formatting.None);
            // A leading "*" makes this a substring test: "*\"right\":" passes for any result with
            // that key, and a bare "*" leaves Contains(""), which always passes, so that case only
            // checks that no error came back.
            if (expected.StartsWith("*")) Assert.Contains(expected.Substring(1), result);
            else Assert.Equal(expected, result);
        }

        [Fact]
        public void StatefulObjects_KeepTheirState_SerialTakesASecondListener()
        {
            // The type name makes the blackboard store "1" as an integer, which is why getAll
            // shows 1 and not "1"; t.b is set without a type and then removed.
            Call("system.siteRemote.blackboard.set", "[\"t.a\",\"1\",\"System.Int32\"]");
            Call("system.siteRemote.blackboard.set", "[\"t.b\",\"x\"]");
            Call("system.siteRemote.blackboard.remove", "[\"t.b\"]");
            // getAll with prefix "t." lists only t.a, and each entry is expected with both the
            // Key/Value and the key/value spellings.
            Assert.Equal("[{\"Key\":\"t.a\",\"key\":\"t.a\",\"Value\":1,\"value\":1}]", Call("system.siteRemote.blackboard.getAll", "[\"t.\"]")["result"].ToString(Formatting.None));
            // a value type the blackboard does not store is refused, not built from the script's JSON
            Assert.Equal(JTokenType.Object, Call("system.siteRemote.blackboard.set", "[\"u.c\",\"\\\"http://a/\\\"\",\"System.Uri\"]")["error"].Type);
            // The language is read back by a separate call, showing that the object keeps its
            // state between requests.
            Call("system.windows.skLegacy.languageManager.setCurrentLanguage", "[\"de\"]");
            Assert.Equal("de", (string)Call("system.windows.skLegacy.languageManager.getCurrentLanguage", "[]")["result"]);
            // Two consecutive next calls must differ by exactly one, e.g. 41 then 42.
            var next = (int)Call("system.uniqueID.next", "[]")["result"];
            Assert.Equal(next + 1, (int)Call("system.uniqueID.next", "[]")["result"]);
            // A second listener id on the same port must also be accepted; both calls are expected
            // to return a null error.
            Assert.Equal(JTokenType.Null, Call("system.io.serial.onDataReceived", "[\"/dev/none\",1]")["error"].Type);
            Assert.Equal(JTokenType.Null, Call("system.io.serial.onDataReceived", "[\"/dev/none\",2]")["error"].Type);
        }

        [Fact]
        public void Callbacks_ReachNode_UntilTheObjectModelIsDisposed()
        {
            var (engine, lines) = Engine.Value;
            // Takes the next node line, failing if none arrives within Wait.
            string Next() { Assert.True(lines.TryTake(out var line, Wait)); return line; }
            var file = Path.Combine(Dir, "objectModelCallback.txt");
            // The euro sign checks that non-ASCII text survives the file read and the hop to node.
            File.WriteAllText(file, "hi \u20ac");

            // ReadTextFile answers through callback 11 with a null error and the file text, not
            // through the RPC result.
            Call("system.io.fileSystem.ReadTextFile", $"[{JsonConvert.ToString(file)},11]");
            Assert.Equal("CB:[11,null,\"hi \u20ac\"]", Next());
            // Parameters are the target path, the size options and the callback id; the callback
            // carries only its id, and the PNG file must exist and be non-empty afterwards.
            Call("system.screenShot.captureScreen", $"[{JsonConvert.ToString(file + ".png")},{{\"targetWidth\":8,\"targetHeight\":6}},12]");
            Assert.Equal("CB:[12]", Next());
            Assert.True(new FileInfo(file + ".png").Length > 0);
            // Both listeners fire on the same screen saver start in no fixed order, so the two
            // lines are sorted before they are compared.
            Call("system.windows.skLegacy.screenSaver.onScreenSaverBegin", "[13]");
            Call("system.activityTracker.registerUserIdleListener", "[14]");
            Call("system.windows.skLegacy.screenSaver.start", "[]");
            Assert.Equal(new[] { "CB:[13]", "CB:[14]" }, new[] { Next(), Next() }.OrderBy(l => l));
            Call("system.windows.skLegacy.screenSaver.stop", "[]");
            Call("system.garmeVan.registerEscGestureListener", "[21]");
            Call("system.garmeVan.registerCustomCommandListener", "[22]");
            Call("system.windows.skLegacy.devices.registerDeviceDataReceivedListener", "[23]");
            // Device data is expected only for devices registered here, so the "other" line in the
            // events below yields no callback.
            Call("system.windows.skLegacy.devices.registerForDeviceData", "[\"scanner\"]");
            Call("system.windows.skLegacy.onScreenKeyboard.onNewLayout", "[24]");
            // what the host gets from the user, the server and its devices
            File.AppendAllText(Path.Combine(Dir, "GarmeVan.LegacyHost.events"),
                "[\"escapeGesture\"]\n[\"customCommand\",\"open\",\"door\"]\n[\"deviceData\",\"other\",\"1\"]\n[\"deviceData\",\"scanner\",\"42\"]\n" +
                "[\"keyboardRect\",0,500,800,768]\n[\"keyboardRect\",0,400,1024,768]\n");
            // The events file appended above feeds the host one JSON array per line; the escape
            // gesture, the custom command and the scanner data arrive in file order, and the
            // "other" device line produces no callback.
            Assert.Equal(new[] { "CB:[21]", "CB:[22,\"open\",\"door\"]", "CB:[23,\"scanner\",\"42\"]" }, new[] { Next(), Next(), Next() });
            // Each keyboardRect line becomes a rectangle object for listener 24, whose left, top,
            // right and bottom are the four numbers in order.
            Assert.Equal("CB:[24,{\"left\":0,\"top\":500,\"right\":800,\"bottom\":768}]", Next());
            Assert.Equal("CB:[24,{\"left\":0,\"top\":400,\"right\":1024,\"bottom\":768}]", Next());
            // keyboardRect returns the last rectangle received, 0,400,1024,768, not the first.
            Assert.Equal("{\"left\":0,\"top\":400,\"right\":1024,\"bottom\":768}", Call("system.windows.skLegacy.onScreenKeyboard.keyboardRect", "[]")["result"].ToString(Formatting.None));

            // Once the object model is disposed, the same read request must produce no callback
            // line within 300 ms; any late line is used as the failure message.
            engine.ObjectModel.Dispose();
            Call("system.io.fileSystem.ReadTextFile", $"[{JsonConvert.ToString(file)},15]");
            Assert.False(lines.TryTake(out var late, 300), late);
        }

        [Fact]
        public void NodeJSApp_RunsAScript_AnswersRootMessagesPingAndQuit()
        {
            // The script answers a prefixed ping and quit on stdin and prints a ready line. It
            // then calls three objects and prints their results, together with its command-line
            // arguments, to stderr as one JSON array.
            var script = Path.Combine(Dir, "objectModelApp.js");
            File.WriteAllText(script, @"var gv = require('garmeVan:garmeVan/objectModel')._garmeVan;
require('readline').createInterface({ input: process.stdin }).on('line', function (line) {
    if (line === 'FD24BB4C0:ping') console.log('FD24BB4C0:pong');
    if (line === 'FD24BB4C0:quit') process.exit(3);
});
console.log('FD24BB4C0:ready');
Promise.all([gv.call('system.current.id'), gv.call('system.apps.startApp', ['sub', { x: 1 }]),
    new Promise(function (resolve) { gv.call('system.io.fileSystem.List', [__dirname + '/assets/rootApp', function (err, files) { resolve(files); }]); })])
    .then(function (r) { console.error(JSON.stringify([r, process.argv.slice(2)])); });
");
            // The start configuration is base64 of UTF-8 JSON naming a node manifest, with the
            // script as its startup file, and the app id "a1".
            var config = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"app\":{\"manifest\":{\"type\":\"node\",\"startupFile\":\"objectModelApp.js\"},\"id\":\"a1\"}}"));
            // Runs the NodeJSApp program under mono in the base directory with all three streams
            // redirected.
            var app = Process.Start(new ProcessStartInfo("mono", $"GarmeVan.NodeJSApp.exe config={config} debugPort=9339")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir });
            try
            {
                var lines = new BlockingCollection<string>();
                app.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
                // Only stderr lines starting with "[" are kept, so the script's JSON result is
                // queued and any other stderr text is dropped.
                app.ErrorDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("[")) lines.Add(e.Data); };
                app.BeginOutputReadLine();
                app.BeginErrorReadLine();
                string Next() { Assert.True(lines.TryTake(out var line, Wait)); return line; }

                // The program's own ready line comes first.
                Assert.Equal("0375F2D23:ready", Next());
                // startApp in the script reaches the parent as an apps.launch request on stdout;
                // the reply written to stdin, result 5, becomes the resolved value of that call.
                Assert.Equal("FD24BB4C0:{\"method\":\"apps.launch\",\"params\":[\"sub\",{\"x\":1}]}", Next());
                app.StandardInput.WriteLine("{\"result\":5}");
                // The expected array holds the app id, the launch result 5, and the listing of
                // assets/rootApp as full paths (one file, main.js). It also holds the arguments
                // after the script, where only the config argument appears and debugPort does not.
                Assert.Equal($"[[\"a1\",5,[\"{Path.Combine(Dir, "assets/rootApp/main.js")}\"]],[\"config={config}\"]]", Next());
                // Ping must be answered with pong, and quit must end the process within ten
                // seconds.
                app.StandardInput.WriteLine("0375F2D23:ping");
                Assert.Equal("0375F2D23:pong", Next());
                app.StandardInput.WriteLine("0375F2D23:quit");
                Assert.True(app.WaitForExit(10000));
            }
            finally
            {
                // Kills the program if an assertion failed before it exited, so no process
                // outlives the test.
                if (!app.HasExited) app.Kill();
            }
        }
    }
}
