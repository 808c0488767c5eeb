/*
 * Tests for a named-pipe remote procedure call layer and for a worker proxy that runs a worker in
 * its own application domain. Each pipe test starts a server under a fresh GUID name, so tests
 * never share a pipe. It subscribes a listener that builds each response from the request, then
 * connects a client and compares what the calls return. The worker test loads CountingWorker from
 * the test assembly through a proxy and checks which domain it runs in.
 */
using System;
using System.Threading.Tasks;
using Seltezo.Framework.NamedPipe;
using Seltezo.Framework.Workers.Isolated;
using Xunit;

namespace Seltezo.Tests
{
    public class FrameworkTests
    {
        private class UpperCaseListener : IRequestListener
        {
            public void OnRequestReceived(object sender, RequestReceivedEventArg e)
            {
                // Payloads travel as JSON strings; method ECHO with "molecule" answers
                // "ECHO:MOLECULE", and only the payload part is upper-cased.
                e.Message.ResponsePayload = Newtonsoft.Json.JsonConvert.SerializeObject(
                    e.Message.Method + ":" + Newtonsoft.Json.JsonConvert.DeserializeObject<string>(e.Message.Payload).ToUpperInvariant());
            }
        }

        [Fact]
        public async Task NamedPipeRemoteProcedureCallReturnsTheListenersResponse()
        {
            var server = new NamedPipeServer(Guid.NewGuid().ToString("N"));
            server.SubscribeToRequests(new UpperCaseListener());
            // StartAsync is not awaited, so the server keeps listening while the test carries on.
            server.StartAsync();

            var client = new NamedPipeClient(server.Name);
            await client.Connect();
            var result = await client.MakeRemoteProcedureCall<string, string>("ECHO", "molecule", 20000);
            await client.Disconnect(true);

            Assert.Equal("ECHO:MOLECULE", result);
        }

        [Fact]
        public async Task NamedPipeServerServesAClientThatReconnects()
        {
            var server = new NamedPipeServer(Guid.NewGuid().ToString("N"));
            server.SubscribeToRequests(new UpperCaseListener());
            server.StartAsync();

            var first = new NamedPipeClient(server.Name);
            await first.Connect();
            Assert.Equal("ECHO:A", await first.MakeRemoteProcedureCall<string, string>("ECHO", "a", 5000));
            await first.Disconnect();

            var second = new NamedPipeClient(server.Name);
            // The second client connects after the first has disconnected, so the server must
            // accept a new connection on the same name.
            await second.Connect("", "", 3000);
            Assert.Equal("ECHO:B", await second.MakeRemoteProcedureCall<string, string>("ECHO", "b", 5000));
            await second.Disconnect(true);
        }

        [Fact]
        public async Task NamedPipeConcurrentCallsEachGetTheirOwnResponse()
        {
            var server = new NamedPipeServer(Guid.NewGuid().ToString("N"));
            server.SubscribeToRequests(new UpperCaseListener());
            server.StartAsync();
            var client = new NamedPipeClient(server.Name);
            await client.Connect();

            var calls = new Task<string>[4];
            for (int i = 0; i < calls.Length; i++)
            {
                // The payload is declared inside the loop, so each lambda captures its own value
                // rather than the shared i.
                string payload = "m" + i;
                // StartNew returns a Task<Task<string>>; Unwrap gives the inner call's task, so
                // WhenAll waits for the responses.
                calls[i] = Task.Factory.StartNew(() => client.MakeRemoteProcedureCall<string, string>("ECHO", payload, 10000), TaskCreationOptions.LongRunning).Unwrap();
            }
            string[] results = await Task.WhenAll(calls);
            await client.Disconnect(true);

            // WhenAll keeps array order rather than finish order, so each position proves that
            // call got its own answer.
            Assert.Equal(new[] { "ECHO:M0", "ECHO:M1", "ECHO:M2", "ECHO:M3" }, results);
        }

        /// <summary>
        /// Deriving from MarshalByRefObject makes calls from the test domain go through a proxy
        /// into the worker's domain, so DomainName reports where the worker really runs.
        /// </summary>
        public class CountingWorker : MarshalByRefObject, ICrossDomainWorker, IDisposable
        {
            public ICustomLogger Logger { get; set; }

            public string DomainName()
            {
                return AppDomain.CurrentDomain.FriendlyName;
            }

            public void Dispose()
            {
            }
        }

        private class CountingWorkerProxy : WorkerProxy<CountingWorker>
        {
            /// <summary>
            /// The assembly file and the full type name are what the proxy is given to create the
            /// worker in another domain.
            /// </summary>
            public CountingWorkerProxy() : base("Seltezo.Tests.dll", typeof(CountingWorker).FullName)
            {
            }
        }

        [Fact]
        public void WorkerProxyCreatesTheWorkerInItsOwnDomain()
        {
            using (var proxy = new CountingWorkerProxy())
            {
                // Init runs before Worker or WorkerDomain is read.
                proxy.Init();
                Assert.Equal(proxy.WorkerDomain.FriendlyName, proxy.Worker.DomainName());
                Assert.NotEqual(AppDomain.CurrentDomain.FriendlyName, proxy.Worker.DomainName());
            }
        }
    }
}
