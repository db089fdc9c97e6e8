// Stand-in for the SDK's servers: starts StandInServer from the command line (args: [port, 0 = any free one] [content folder]).
using System;
using System.Threading;

namespace Elrolix.Stubs
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            var contentDir = args.Length > 1 ? args[1] : StandInServer.DefaultContentDir;

            var server = new StandInServer { Log = Console.WriteLine };
            Console.WriteLine("listening on " + server.Start(port, contentDir));

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
