// Stand-in for the token service: runs the server of Server.cs alone, on 127.0.0.1.
using System;
using System.IO;
using Microsoft.Extensions.Hosting;

namespace TokenServer
{
    /// <summary>
    /// dotnet run -- &lt;port&gt; [dataDir]; dataDir defaults to the data folder copied to the output.
    /// </summary>
    internal static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: dotnet run -- <port> [dataDir]");
                return 2;
            }
            string dataDir = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            var app = Server.Start(dataDir, port);
            Console.WriteLine("Token service on http://127.0.0.1:" + port + "/");
            app.WaitForShutdown();
            return 0;
        }
    }
}
