/*
 * Exercises the JSON-RPC layer: interface registration and dispatch on an in-process host,
 * renaming and hiding by attributes, typed calls and proxies, then the same calls over TCP between
 * MessageServer and MessageClient. Call builds a raw request with id 7, runs it through Invoke,
 * turns the reply back into text with ToJsonString and parses it, so tests can read result, error
 * and id. The TCP tests take a free port and poll with SpinWait under a 5-second limit for
 * asynchronous results, with short sleeps only where the order of bytes on the wire matters.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dralevio.JsonRPC;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarmeVan.Tests.JsonRPC
{
    /// <summary>
    /// Methods are called as test.calc.&lt;name&gt;; Double is reachable only as twice, and Secret
    /// not at all.
    /// </summary>
    [RPCInterface("test.calc")]
    public interface ICalc
    {
        int Add(int a, int b);
        string Fail(string message);
        [RPCMethod("twice")] int Double(int value);
        [RPCIgnore] int Secret();
        DateTime Stamp();
        string Echo(string text);
        void Note(string text);
    }

    public class Calc : ICalc
    {
        /// <summary>
        /// Lets tests see that a void Note call reached this instance.
        /// </summary>
        public string Noted;
        public int Add(int a, int b) => a + b;
        public string Fail(string message) => throw new InvalidOperationException(message);
        public int Double(int value) => value * 2;
        public int Secret() => 42;
        public DateTime Stamp() => new DateTime(2020, 5, 17, 8, 30, 0);
        public string Echo(string text) => text;
        public void Note(string text) => Noted = text;
    }

    /// <summary>
    /// Count and Add come only from ICounterBase; ICounter itself declares no members.
    /// </summary>
    public interface ICounterBase { int Count { get; set; } int Add(int a, int b); }
    public interface ICounterMid : ICounterBase { }
    [RPCInterface("test.counter")] public interface ICounter : ICounterMid { }
    public class Counter : ICounter { public int Count { get; set; } public int Add(int a, int b) => a + b; }

    public class JsonRpcTests
    {
        private static JObject Call(LocalRPCHost host, string method, string args)
        {
            // Joined by string concatenation, so args must already be JSON text; for example "2,3"
            // gives params [2,3].
            var json = "{\"method\":\"" + method + "\",\"params\":[" + args + "],\"id\":7}";
            return JObject.Parse(host.ToJsonString(host.Invoke(json)));
        }

        [Fact]
        public void LocalDispatchAnswersResultsAndErrors()
        {
            var host = new LocalRPCHost();
            host.RegisterInterface<ICalc>(new Calc());

            var ok = Call(host, "test.calc.Add", "2,3");
            Assert.Equal(5, (int)ok["result"]);
            Assert.Equal("7", (string)ok["id"]);
            // A successful call carries an explicit null error rather than omitting the field.
            Assert.Equal(JTokenType.Null, ok["error"].Type);

            var thrown = Call(host, "test.calc.Fail", "\"boom\"")["error"];
            Assert.Equal((int)JsonRPCErrorId.OperationFailed, (int)thrown["id"]);
            Assert.Contains("boom", (string)thrown["message"]);

            // An unknown method and an unknown interface both give error id 3.
            Assert.Equal(3, (int)Call(host, "test.calc.Nope", "")["error"]["id"]);
            Assert.Equal(3, (int)Call(host, "test.other.Add", "2,3")["error"]["id"]);
        }

        [Fact]
        public void RPCMethodRenamesAndRPCIgnoreHides()
        {
            var host = new LocalRPCHost();
            host.RegisterInterface<ICalc>(new Calc());

            Assert.Equal(8, (int)Call(host, "test.calc.twice", "4")["result"]);
            // Once RPCMethod renames a method, its CLR name is not registered.
            Assert.Equal(3, (int)Call(host, "test.calc.Double", "4")["error"]["id"]);
            Assert.Equal(3, (int)Call(host, "test.calc.Secret", "")["error"]["id"]);
        }

        [Fact]
        public void UnregisterInterfaceStopsDispatch()
        {
            var host = new LocalRPCHost();
            var calc = new Calc();
            host.RegisterInterface<ICalc>(calc);
            Assert.Equal(5, (int)Call(host, "test.calc.Add", "2,3")["result"]);

            host.UnregisterInterface<ICalc>(calc);
            Assert.Equal(3, (int)Call(host, "test.calc.Add", "2,3")["error"]["id"]);
        }

        [Fact]
        public void TypedCallsByMethodName()
        {
            var host = new LocalRPCHost();
            var calc = new Calc();
            host.RegisterInterface<ICalc>(calc);

            // Calling by method name needs no proxy; the result-typed overload already has
            // RawResult set when it returns on a local host.
            host.Invoke<ICalc>("Note", "hi");
            Assert.Equal("hi", calc.Noted);
            Assert.Equal(5, host.Invoke<int, ICalc>("Add", 2, 3).RawResult);
        }

        [Fact]
        public void LocalProxyCallsTheRegisteredInterface()
        {
            var host = new LocalRPCHost();
            var calc = new Calc();
            host.RegisterInterface<ICalc>(calc);
            // The proxy rethrows the target's exception type together with its message, as the
            // Fail assertion shows.
            var proxy = host.GetProxy<ICalc>();

            Assert.Equal(5, proxy.Add(2, 3));
            Assert.Equal(8, proxy.Double(4));
            Assert.Contains("boom", Assert.Throws<InvalidOperationException>(() => proxy.Fail("boom")).Message);
            proxy.Note("x");
            Assert.Equal("x", calc.Noted);

            // an interface two levels down: inherited members once each, the property set on the target
            var counter = new Counter();
            host.RegisterInterface<ICounter>(counter);
            var counterProxy = host.GetProxy<ICounter>();
            Assert.Equal(5, counterProxy.Add(2, 3));
            counterProxy.Count = 4;
            Assert.Equal(4, counter.Count);
            Assert.Equal(4, counterProxy.Count);
        }

        [Fact]
        public void RemoteCallsAndBroadcastOverTcp()
        {
            int port = ProgramProcess.FreePort();

            // A 5-byte receive buffer forces each request to arrive in many small reads.
            var server = new MessageServer(port) { ReceiveBufferLength = 5 };
            int connecting = 0;
            server.OnClientConnecting += (object s, Socket c, ref bool accept) => connecting++;
            var serverHost = new RPCHost(server, false);
            serverHost.RegisterInterface<ICalc>(new Calc());

            var client = new MessageClient("127.0.0.1", port, true);
            var clientHost = new RPCHost(client, false);
            var notes = new Calc();
            // The client host registers its own ICalc so the server's Note broadcast below has a
            // target.
            clientHost.RegisterInterface<ICalc>(notes);
            var proxy = clientHost.GetProxy<ICalc>();

            Assert.Equal(5, proxy.Add(2, 3));
            client.ReceiveBufferLength = 5;
            // small odd chunks split the multi-byte characters on both sides
            Assert.Equal("żółć € ok", proxy.Echo("żółć € ok"));
            Assert.Equal(new DateTime(2020, 5, 17, 8, 30, 0), proxy.Stamp());
            Assert.Throws<InvalidOperationException>(() => proxy.Fail("boom"));

            // The broadcast expects no reply, so its arrival is polled on notes.Noted.
            serverHost.Invoke<ICalc>("Note", "to all");
            Assert.True(SpinWait.SpinUntil(() => notes.Noted != null, 5000));
            Assert.Equal("to all", notes.Noted);

            // the accept aborted by Dispose is no client (under Mono it threw on a pool thread, killing the process)
            client.Dispose();
            server.Dispose();
            // Gives the aborted accept time to settle before the count is checked.
            Thread.Sleep(300);
            Assert.Equal(1, connecting);
        }

        [Fact]
        public void RemoteErrorReplyReachesAValueTypedCall()
        {
            int port = ProgramProcess.FreePort();

            using (var server = new MessageServer(port))
            using (var client = new MessageClient("127.0.0.1", port, true))
            {
                new RPCHost(server, false).RegisterInterface<ICalc>(new Calc());
                var clientHost = new RPCHost(client, false);

                // Discount does not exist, Stamp is sent an argument it does not take, and Echo's
                // string cannot be read as int; all three must complete rather than hang.
                var missing = clientHost.Invoke<int, ICalc>("Discount", 10);
                var stamp = clientHost.Invoke<DateTime, ICalc>("Stamp", 1);
                var echo = clientHost.Invoke<int, ICalc>("Echo", "abc");
                Assert.True(SpinWait.SpinUntil(() => missing.IsCompleted && stamp.IsCompleted && echo.IsCompleted, 5000));
                Assert.Equal(JsonRPCErrorId.MethodOrInterfaceNotFound, missing.Error.ErrorId);
                Assert.Equal(JsonRPCErrorId.MethodOrInterfaceNotFound, stamp.Error.ErrorId);
                // a reply that does not read as the caller's type completes the call with an error
                Assert.NotNull(echo.Error);
            }
        }

        [Fact]
        public void ServerAcceptsAfterARejectAndDisposeClosesItsClients()
        {
            int port = ProgramProcess.FreePort();

            var server = new MessageServer(port);
            int connecting = 0, connected = 0;
            // Rejects the first connection and accepts every later one.
            server.OnClientConnecting += (object s, Socket c, ref bool accept) => accept = ++connecting > 1;
            server.OnClientConnected += (s, id) => connected++;
            using (new MessageClient("127.0.0.1", port, true))
                Assert.True(SpinWait.SpinUntil(() => connecting == 1, 5000));
            var client = new MessageClient("127.0.0.1", port, true);
            Assert.True(SpinWait.SpinUntil(() => connected == 1, 5000));

            bool disconnected = false;
            client.OnDisconnected += (s, byError) => disconnected = true;
            // Disposing the server must close the client it accepted, which raises OnDisconnected.
            server.Dispose();
            Assert.True(SpinWait.SpinUntil(() => disconnected, 5000));
            client.Dispose();

            // a synchronous connect that is refused fails
            Assert.Throws<SocketException>(() => new MessageClient("127.0.0.1", port, true));
        }

        [Fact]
        public void ServerKeepsEachClientsPartOfAMessageApart()
        {
            int port = ProgramProcess.FreePort();

            // Raw TcpClient writes let the test choose exactly where the request is split.
            var request = System.Text.Encoding.UTF8.GetBytes("{\"method\":\"test.calc.Add\",\"params\":[2,3],\"id\":\"1\"}");
            using (var server = new MessageServer(port))
            using (var a = new TcpClient("127.0.0.1", port))
            using (var b = new TcpClient("127.0.0.1", port))
            {
                new RPCHost(server, false).RegisterInterface<ICalc>(new Calc());
                // Client a sends the first 20 bytes, b sends a whole request, then a sends the
                // rest; both must get result 5, so each connection's partial message is buffered
                // separately.
                a.GetStream().Write(request, 0, 20);
                Thread.Sleep(300);
                b.GetStream().Write(request, 0, request.Length);
                Thread.Sleep(300);
                a.GetStream().Write(request, 20, request.Length - 20);
                foreach (var c in new[] { a, b })
                {
                    var reply = new byte[1000];
                    c.ReceiveTimeout = 5000;
                    Assert.Contains("\"result\":5", System.Text.Encoding.UTF8.GetString(reply, 0, c.GetStream().Read(reply, 0, reply.Length)));
                }
            }
        }
    }
}
