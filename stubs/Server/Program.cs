using System;
using System.Threading.Tasks;

namespace MelleNix.Server
{
    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/Server [-- --port N]; the proxy port defaults to 8888.
        /// </summary>
        public static async Task Main(string[] args)
        {
            int port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 8888;
            var backend = new Backend();
            await backend.StartAsync(port);
            Console.WriteLine("Backend stand-in: proxy on http://127.0.0.1:" + backend.Port + ", data in " + backend.DataFolder);
            await backend.WaitForShutdownAsync();
        }
    }
}
