// Stand-in for the hosting service: starts the server (HostingServer) on 127.0.0.1 and prints its base address.
// Usage: mono HostingService.exe <data folder> [port]
using System;
using System.Threading;

namespace HostingService
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("Usage: HostingService.exe <data folder> [port]");
                return 2;
            }

            var server = new HostingServer(args[0], args.Length == 2 ? int.Parse(args[1]) : 0);
            server.Start();
            Console.WriteLine(server.BaseUri);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
