// Stand-in for the product's web service (velvono.example), which cannot be had here.
// Usage: mono VelvonoApi.exe [--port 5055] [--data data.json] [--uploads uploads]   (port 0 = a free port)
// Prints "Listening on <base url>", then one line per request, and runs until killed.
using System;
using System.Threading;

namespace VelvonoApi
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5055;
            string data = "data.json", uploads = "uploads";
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (value == null || (args[i] == "--port" && !int.TryParse(value, out port)))
                    return Usage();
                if (args[i] == "--data") data = value;
                else if (args[i] == "--uploads") uploads = value;
                else if (args[i] != "--port") return Usage();
            }

            using (var server = VelvonoServer.Start(port, data, uploads))
            {
                Console.WriteLine($"Listening on {server.BaseUrl}");
                new ManualResetEvent(false).WaitOne();
            }
            return 0;
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: VelvonoApi.exe [--port N] [--data FILE] [--uploads DIR]");
            return 2;
        }
    }
}
