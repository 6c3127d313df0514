// Stand-in for the terminals' server (not reachable here).
// Usage: MusicTerminalServer.exe PORT MUSICFOLDER CODE...
using System;
using System.Linq;
using System.Threading;

namespace MusicTerminalServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 3 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: MusicTerminalServer PORT MUSICFOLDER CODE...");
                return 2;
            }
            var server = new TerminalServer(port, args[1], args.Skip(2));
            server.Start();
            Console.WriteLine("listening on " + server.Url + ", plan from " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
