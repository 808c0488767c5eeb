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
                e.Message.ResponsePayload = Newtonsoft.Json.JsonConvert.SerializeObject(
                    e.Message.Method + ":" + Newtonsoft.Json.JsonConvert.DeserializeObject<string>(e.Message.Payload).ToUpperInvariant());
            }
        }

        [Fact]
        public async Task NamedPipeRemoteProcedureCallReturnsTheListenersResponse()
        {
            var server = new NamedPipeServer(Guid.NewGuid().ToString("N"));
            server.SubscribeToRequests(new UpperCaseListener());
            server.StartAsync();

            var client = new NamedPipeClient(server.Name);
            await client.Connect();
            var result = await client.MakeRemoteProcedureCall<string, string>("ECHO", "molecule", 20000);
            await client.Disconnect(true);

            Assert.Equal("ECHO:MOLECULE", result);
        }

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
            public CountingWorkerProxy() : base("Seltezo.Tests.dll", typeof(CountingWorker).FullName)
            {
            }
        }

        [Fact]
        public void WorkerProxyCreatesTheWorkerInItsOwnDomain()
        {
            using (var proxy = new CountingWorkerProxy())
            {
                proxy.Init();
                Assert.Equal(proxy.WorkerDomain.FriendlyName, proxy.Worker.DomainName());
                Assert.NotEqual(AppDomain.CurrentDomain.FriendlyName, proxy.Worker.DomainName());
            }
        }
    }
}
