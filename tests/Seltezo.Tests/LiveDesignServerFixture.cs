using System;
using System.IO;
using LiveDesignStandIn;

namespace Seltezo.Tests
{
    /// <summary>
    /// The LiveDesign stand-in on a free 127.0.0.1 port, over a copy of its sample data, which
    /// prepareData may change before the stand-in reads it.
    /// </summary>
    public sealed class LiveDesignServerFixture : IDisposable
    {
        private readonly LiveDesignServer m_server;

        public LiveDesignServerFixture(Action<string> prepareData = null)
        {
            prepareData?.Invoke(DataDir);
            int port = LiveDesignClientTests.FreePort();
            m_server = LiveDesignServer.Start(port, DataDir);
            Url = "http://127.0.0.1:" + port;
        }

        public string DataDir { get; } = LiveDesignClientTests.CopySampleData();

        public string Url { get; }

        public void Dispose()
        {
            m_server.Stop();
            Directory.Delete(DataDir, true);
        }
    }
}
