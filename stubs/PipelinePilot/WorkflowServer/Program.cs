// Stand-in for the workflow server: `WorkflowServer.exe <port> <data folder>` serves
// http://127.0.0.1:<port>/ from the data folder until the process is ended.
using System;
using System.Threading;

namespace WorkflowServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new Server(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine("Workflow server listening on http://127.0.0.1:" + args[0] + "/ with data from " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
