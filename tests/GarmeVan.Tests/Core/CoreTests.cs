/*
 * Builds Unity containers through Modules.InitializeModules, mostly with the Core module alone,
 * and checks what Core provides: module start-up order and lifetimes, command line and
 * configuration, child and node processes, standard input, the dispatcher, the log and the string
 * table. Where real process arguments or child processes are needed, the tests start them: a C#
 * program compiled at run time for the command line, and node for the process tests. Every wait is
 * bounded by Wait, so a missing line fails a test instead of hanging it.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GarmeVan.Base;
using GarmeVan.Base.Contracts;
using GarmeVan.Core;
using GarmeVan.Core.Contracts;
using Microsoft.CSharp;
using Microsoft.Practices.Unity;
using Xunit;

namespace GarmeVan.Tests.Core
{
    public class CoreTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Core alone; each call gives a new container with its own Core services, which the
        /// lifetime test relies on.
        /// </summary>
        static IUnityContainer NewContainer() => Modules.InitializeModules(new[] { typeof(GarmeVan.Core.Module) });

        // Modules that record the calls InitializeModules makes on them.
        public static readonly List<string> Calls = new List<string>();

        /// <summary>
        /// Create is the static factory InitializeModules is expected to call with the container;
        /// FirstModule keeps that container so that Initialize can check Core's ICommandLine
        /// already resolves, which records True.
        /// </summary>
        public class FirstModule : IModule
        {
            IUnityContainer container;
            public static IModule Create(IUnityContainer container = null) { Calls.Add("create first"); return new FirstModule { container = container }; }
            public void Initialize() { Calls.Add("init first " + (container.Resolve<ICommandLine>() != null)); }
        }

        public class SecondModule : IModule
        {
            public static IModule Create(IUnityContainer container = null) { Calls.Add("create second"); return new SecondModule(); }
            public void Initialize() { Calls.Add("init second"); }
        }

        [Fact]
        public void InitializeModules_CreatesAllInOrderThenInitializes_CoreLifetimes()
        {
            // Calls is static, so it is emptied first; entries from an earlier run would break the
            // order check.
            Calls.Clear();
            var container = Modules.InitializeModules(new[] { typeof(GarmeVan.Core.Module), typeof(FirstModule), typeof(SecondModule) });

            // All modules are created, in the order given, before any is initialized, and Core
            // comes first so its services are in place for FirstModule's Initialize.
            Assert.Equal(new[] { "create first", "create second", "init first True", "init second" }, Calls);
            foreach (var shared in new[] { typeof(ICommandLine), typeof(IApplicationConfig), typeof(IAppInfo), typeof(INodeJSProcess),
                typeof(IDispatcher), typeof(IEventHub), typeof(ILog), typeof(IDebugConsoleOutput) })
            {
                Assert.Same(container.Resolve(shared), container.Resolve(shared));
            }
            // Unlike the services above, the process starter is resolved anew each time, so each
            // resolve manages its own child process.
            Assert.NotSame(container.Resolve<IProcessStarter>(), container.Resolve<IProcessStarter>());
            // Core services belong to each container.
            Assert.NotSame(container.Resolve<ILog>(), NewContainer().Resolve<ILog>());
        }

        /// <summary>
        /// Edits the dictionary GetArguments returned, then prints the arguments again, so the
        /// first line shows that the edit did not reach CommandLine; the next lines print typed
        /// reads of arguments and of the decoded configuration.
        /// </summary>
        const string ChildSource = @"
using System;
using System.Linq;
using GarmeVan.Core.Contracts;
using Microsoft.Practices.Unity;
class Child {
    static void Main() {
        var c = GarmeVan.Base.Modules.InitializeModules(new[] { typeof(GarmeVan.Core.Module) });
        var commandLine = c.Resolve<ICommandLine>();
        var config = c.Resolve<IApplicationConfig>();
        var copy = commandLine.GetArguments();
        copy[""x""] = ""changed"";
        copy.Add(""added"", ""1"");
        Console.WriteLine(string.Join("";"", commandLine.GetArguments().Select(p => p.Key + ""="" + p.Value)));
        Console.WriteLine(commandLine.GetArgument<bool>(""debug"") + "" "" + commandLine.GetArgument<int>(""debugPort"") + "" "" +
            commandLine.GetArgument<int>(""absent"") + "" "" + commandLine.GetArgument<bool>(""nodebug"") + "" "" + commandLine.GetArgument<string>(""x""));
        Console.WriteLine(config.Get<string>(""app.manifest.type"") + "" "" + config.Get<bool>(""app.manifest.isRootApp"") + "" "" +
            config.Get(""app.startType"", ""normal"") + "" "" + config.Get(""app.id"", ""none"") + "" ["" + config.Get<string>(""app.missing.deeper"") + ""] "" +
            config.Exists(""app.manifest"") + "" "" + config.Exists(""app.nothing""));
    }
}";

        [Fact]
        public void CommandLineAndConfig_FromProcessArguments()
        {
            // CommandLine reads the real process arguments, so a small program compiled here runs
            // Core in a child process started with known arguments.
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            var exe = Path.Combine(dir, "CoreCommandLineChild.exe");
            var parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll",
                typeof(Modules).Assembly.Location, typeof(ICommandLine).Assembly.Location, typeof(IUnityContainer).Assembly.Location },
                exe) { GenerateExecutable = true };
            // Unity is a portable library: the compiler needs the System.Runtime facade.
            parameters.ReferencedAssemblies.Add(Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "Facades", "System.Runtime.dll"));
            var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, ChildSource);
            Assert.False(compiled.Errors.HasErrors, string.Join("\n", compiled.Errors.Cast<CompilerError>()));

            // Spaces are added until the byte count is not a multiple of 3, so the base64 ends in
            // padding (a 70-byte text, 70 % 3 = 1, ends in ==) and config= must be split only at
            // its first '='.
            var json = "{\"app\":{\"manifest\":{\"type\":\"webAndNode\",\"isRootApp\":true},\"id\":null}}";
            while (Encoding.UTF8.GetByteCount(json) % 3 == 0) json += " ";
            var config = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
            Assert.EndsWith("=", config);

            var child = Process.Start(new ProcessStartInfo(exe, $"config={config} debug debugPort=9229 x=a=b")
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir });
            // Reading all output before waiting keeps the child from blocking on a full pipe;
            // splitting on both carriage return and line feed copes with either line ending.
            var output = child.StandardOutput.ReadToEnd().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.True(child.WaitForExit(10000));

            // Order is kept and each argument splits at its first '=', so x=a=b has the value a=b
            // and debug, with no '=', an empty value; the copy's edits are absent.
            Assert.Equal($"config={config};debug=;debugPort=9229;x=a=b", output[0]);
            // A present flag with an empty value reads as true, an absent int as 0 and an absent
            // bool as false.
            Assert.Equal("True 9229 0 False a=b", output[1]);
            // app.id is null in the JSON, so Get falls back to none as for a missing key; a path
            // through a missing object gives null, printed between empty brackets.
            Assert.Equal("webAndNode True normal none [] True False", output[2]);

            // This test process has no config= argument: an empty configuration.
            var empty = NewContainer().Resolve<IApplicationConfig>();
            Assert.Null(empty.Get<string>("app.manifest.type"));
            Assert.Equal(5, empty.Get("a.b", 5));
            Assert.False(empty.Exists("app"));
        }

        [Fact]
        public void ProcessStarter_LinesBothWays_ExitCode_Terminate()
        {
            var container = NewContainer();
            var starter = container.Resolve<IProcessStarter>();
            var lines = new BlockingCollection<string>();
            var exitCode = new BlockingCollection<int>();
            // This handler throws on every line, yet the next one must still receive each line, so
            // one failing handler does not stop the others.
            starter.StandardOutLineEmitted += line => throw new InvalidOperationException("one failing handler");
            starter.StandardOutLineEmitted += lines.Add;
            starter.WriteLineToStandardInput("before start"); // no process yet: nothing happens

            // The script writes up first, echoes each input line with an echo: prefix and exits
            // with 3 on quit.
            starter.StartProcess("node", "-e \"require('readline').createInterface({input: process.stdin}).on('line', l => { " +
                "if (l === 'quit') process.exit(3); console.log('echo:' + l); }); console.log('up')\"", null, exitCode.Add);
            Assert.True(lines.TryTake(out var first, Wait));
            Assert.Equal("up", first);
            // The umlaut checks that non-ASCII text survives both pipes unchanged.
            starter.WriteLineToStandardInput("hällo");
            Assert.True(lines.TryTake(out var echo, Wait));
            Assert.Equal("echo:hällo", echo);
            // Each read of NextId gives a larger number, so the left read is the smaller.
            Assert.True(starter.NextId < starter.NextId);
            var exited = new ManualResetEvent(false);
            starter.ChildProcess.Exited += (s, e) => exited.Set();
            starter.WriteLineToStandardInput("quit");
            Assert.True(exitCode.TryTake(out var code, Wait));
            Assert.Equal(3, code);
            Assert.True(exited.WaitOne(Wait));
            starter.WriteLineToStandardInput("after exit"); // process gone: nothing happens

            // A new starter with its own endless node process; TerminatesProcess must end it so
            // that the exit callback still runs.
            var running = container.Resolve<IProcessStarter>();
            running.StartProcess("node", "-e \"setInterval(() => {}, 1000)\"", null, exitCode.Add);
            running.TerminatesProcess();
            Assert.True(exitCode.TryTake(out _, Wait));
        }

        [Fact]
        public void NodeJSProcess_RunsScriptWithArguments_Messages_ExitCode()
        {
            var script = Path.Combine(Path.GetTempPath(), "garmevan-core-test-" + Guid.NewGuid() + ".js");
            File.WriteAllText(script,
                "console.log('args:' + process.execArgv.join(',') + '|' + process.argv.slice(2).join(','));\n" +
                "require('readline').createInterface({input: process.stdin}).on('line', l => {\n" +
                "  if (l.startsWith('quit:')) process.exit(+l.substring(5)); console.log('got:' + l); });\n");
            try
            {
                var node = NewContainer().Resolve<INodeJSProcess>();
                var messages = new BlockingCollection<string>();
                var exitCode = new BlockingCollection<int>();
                node.MessageReceived += messages.Add;
                // true with port 0 becomes --inspect=0 among node's own arguments, and the
                // argument string is split at spaces into config=abc= and debug for the script, as
                // the first message shows.
                node.Start(script, true, 0, "config=abc= debug", exitCode.Add);

                Assert.True(messages.TryTake(out var args, Wait));
                Assert.Equal("args:--inspect=0|config=abc=,debug", args);
                node.SendMessage("ping");
                Assert.True(messages.TryTake(out var reply, Wait));
                Assert.Equal("got:ping", reply);
                // The script exits with the number after quit:, so the callback must receive 7.
                node.SendMessage("quit:7");
                Assert.True(exitCode.TryTake(out var code, Wait));
                Assert.Equal(7, code);
            }
            finally
            {
                File.Delete(script);
            }
        }

        // Standard input whose lines the test hands in.
        class LineQueueReader : TextReader
        {
            public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
            /// <summary>
            /// Take blocks until the test adds a line, so a reader waits as on a real console
            /// instead of meeting the end of input.
            /// </summary>
            public override string ReadLine() => Lines.Take();
        }

        [Fact]
        public void ProcessInputHandler_EveryHandlerGetsEveryLine()
        {
            var stdin = new LineQueueReader();
            var original = Console.In;
            // Console.In is replaced before the handler is resolved and restored in finally so
            // later tests read the real input.
            Console.SetIn(stdin);
            try
            {
                var handler = NewContainer().Resolve<IProcessInputHandler>();
                var first = new BlockingCollection<string>();
                var second = new BlockingCollection<string>();
                // The first handler returns true and the second false; both must still get both
                // lines, so a handler's result does not keep a line from the others.
                handler.InputLineRead += line => { first.Add(line); return true; };
                handler.InputLineRead += line => { second.Add(line); return false; };
                stdin.Lines.Add("0375F2D23:ping");
                stdin.Lines.Add("8A491A49C:quit");
                foreach (var received in new[] { first, second })
                {
                    Assert.True(received.TryTake(out var a, Wait));
                    Assert.True(received.TryTake(out var b, Wait));
                    Assert.Equal(new[] { "0375F2D23:ping", "8A491A49C:quit" }, new[] { a, b });
                }
                handler.Exit();
                stdin.Lines.Add("after exit");
                // After Exit no further line may reach a handler within 200 ms.
                Assert.False(first.TryTake(out _, 200));
            }
            finally
            {
                Console.SetIn(original);
            }
        }

        [Fact]
        public void Dispatcher_RunsQueuedWorkInOrderOnItsOwnThread()
        {
            var dispatcher = NewContainer().Resolve<IDispatcher>();
            var caller = Thread.CurrentThread.ManagedThreadId;
            var ran = new BlockingCollection<string>();
            var release = new ManualResetEvent(false);
            // The first work waits for release, which is set only after both BeginInvoke calls
            // have returned, so BeginInvoke must neither run work on the caller nor wait for it.
            dispatcher.BeginInvoke(new Action(() => { release.WaitOne(); ran.Add("first"); }));
            dispatcher.BeginInvoke(new Action(() => ran.Add(Thread.CurrentThread.ManagedThreadId == caller ? "same" : "other")));
            release.Set(); // BeginInvoke has returned while the first work still waited
            Assert.True(ran.TryTake(out var a, Wait));
            Assert.True(ran.TryTake(out var b, Wait));
            // The second work runs only after the first, and on a thread other than the test's.
            Assert.Equal(new[] { "first", "other" }, new[] { a, b });
        }

        [Fact]
        public void Log_RaisesMessageWithSequenceNumbers()
        {
            var log = NewContainer().Resolve<ILog>();
            var messages = new List<string>();
            log.Message += (seqNo, localTime, utcOffset, type, level, facility, text) => messages.Add($"{seqNo} {type} {level} {facility} {text}");
            log.Log(LogType.EventLog, LogLevel.Warning, "GarmeVanNG", "first");
            log.Log(LogType.Console, LogLevel.Info, "app", "second");
            // Sequence numbers start at 1 in a new container's log, and type and level arrive as
            // numbers, e.g. EventLog as 2 and Warning as 3.
            Assert.Equal(new[] { "1 2 3 GarmeVanNG first", "2 0 2 app second" }, messages);
        }

        [Fact]
        public void StringTable_LooksUpByLocale()
        {
            var file = Path.Combine(Path.GetTempPath(), "garmevan-strings-" + Guid.NewGuid() + ".xml");
            File.WriteAllText(file, "<strings><string id='ok'><text locale='en'>OK</text><text locale='de'>Gut</text>" +
                "<text locale='de-AT'>Passt</text></string></strings>");
            try
            {
                var table = StringTable.Load(file);
                var seen = new List<string>();
                foreach (var locale in new[] { "de-AT", "de-DE", "fr" })
                {
                    table.CurrentLocale = locale;
                    seen.Add(table.GetString("ok"));
                }
                // de-AT has its own text; de-DE has none and falls to the de text; fr has neither
                // and falls to the en text.
                Assert.Equal(new[] { "Passt", "Gut", "OK" }, seen);
                Assert.Null(table.GetString("unknown"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
