// Stand-in for the MobConf server: `dotnet run --project stubs/MobConfServer` serves Config.xml on
// http://127.0.0.1:51600 (settings: PORT, CONFIG = path of a MobConfig XML file).
using System;
using System.IO;

namespace MobConfServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("PORT"), out int p) ? p : MobConfService.DefaultPort;
            string config = Environment.GetEnvironmentVariable("CONFIG") ?? Path.Combine(AppContext.BaseDirectory, "Config.xml");
            using (MobConfService server = MobConfService.Start(port, config, Console.Out))
            {
                Console.WriteLine("MobConf server stand-in on " + server.Url + " serving " + config + "; Ctrl+C stops it");
                server.WaitForShutdown();
            }
        }
    }
}
