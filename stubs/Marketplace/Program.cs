// A stand-in for the defunct Windows Phone marketplace catalog server (catalog.zune.net), written for
// this project: it serves a catalog computed from a folder of .xap files. This file is the entry point.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace EzMarket.Stubs.Marketplace
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port)
                || port < 1 || port > 65535 || !Directory.Exists(args[1]))
            {
                Console.Error.WriteLine("Usage: Marketplace.exe <port> <folder-of-xaps>");
                return 2;
            }

            string prefix = "http://127.0.0.1:" + port + "/";
            var server = new CatalogServer(prefix, args[1]);
            server.Start();

            Console.WriteLine("Listening on " + prefix + " (" + server.AppCount + " packages)");
            Console.WriteLine("Client settings:");
            Console.WriteLine("  ItemURL   = " + prefix + "v3.2/{1}/apps/{0}?version=latest&clientType=WinMobile%207.1&store=Zest");
            Console.WriteLine("  SearchURL = " + prefix + "v3.2/{0}/apps?q={1}&clientType=WinMobile%207.1&store={2}");
            Console.WriteLine("  ImageURL  = " + prefix + "v3.2/{0}/image/{1}?width={2}&height={3}");
            Console.WriteLine("  ReviewURL = " + prefix + "v3.2/{1}/apps/{0}/reviews/");
            Console.WriteLine("Press Enter to stop.");

            // Without a console to read from (stdin closed or redirected), serve until killed.
            if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            server.Stop();
            return 0;
        }
    }
}
