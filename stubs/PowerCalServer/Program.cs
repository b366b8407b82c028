// Stand-in server: runs FileServer on 127.0.0.1 until Enter is pressed or the process is stopped.
// Usage: dotnet run --project stubs/PowerCalServer -- <folder> [port, 8080 by default]
using System;
using System.Threading;

namespace PowerCalServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: PowerCalServer <folder> [port]");
                return 2;
            }

            var port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            using (var server = new FileServer(args[0], port))
            {
                server.Start();
                Console.WriteLine("Serving " + server.Folder + " at " + server.BaseUrl);
                if (Console.IsInputRedirected)
                {
                    Thread.Sleep(Timeout.Infinite);
                }

                Console.ReadLine();
            }

            return 0;
        }
    }
}
