// Stand-in for the game's server (a game server is not rebuilt): the console program that runs Server until Ctrl+C.
//   dotnet run --project stubs/GameServer [-- --ini PATH] [--port N] [--data PATH] [--war-phase SECONDS]
// The port and the versions come from the program's settings, Resources/MyIni.txt (serverInfoURL, bundleVersion), found
// by looking from the current folder and from the program's folder upwards; --ini names another file, --port overrides
// the port, --data names another new-player data file (default NewPlayer.json beside the program), --war-phase the length
// of a guild war's phase (default 180 seconds).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }

            string iniPath;
            if (!options.TryGetValue("ini", out iniPath))
            {
                iniPath = FindUpwards(Directory.GetCurrentDirectory()) ?? FindUpwards(AppContext.BaseDirectory);
            }
            Dictionary<string, string> ini = iniPath != null ? ReadIni(iniPath) : new Dictionary<string, string>();

            int port = 0;
            string text;
            if (options.TryGetValue("port", out text)) port = int.Parse(text);
            else if (ini.TryGetValue("serverInfoURL", out text)) port = new Uri(text).Port;
            if (port <= 0)
            {
                Console.Error.WriteLine("GameServer: no port; give --port N or --ini PATH (a MyIni.txt with serverInfoURL)");
                return 1;
            }

            string dataPath;
            options.TryGetValue("data", out dataPath);
            using (Server server = new Server(port, dataPath))
            {
                if (ini.TryGetValue("bundleVersion", out text)) server.version = text;
                if (options.TryGetValue("war-phase", out text)) server.warPhase = int.Parse(text);
                server.Start();
                Console.WriteLine("GameServer: listening at " + server.baseUrl + " (server message " + server.baseUrl + Server.ServerMessagePath + "); Ctrl+C stops it");
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += delegate (object sender, ConsoleCancelEventArgs e) { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }

        // The program's settings, Resources/MyIni.txt, in folder or above it; null when there is none.
        internal static string FindUpwards(string folder)
        {
            for (DirectoryInfo d = new DirectoryInfo(folder); d != null; d = d.Parent)
            {
                string path = Path.Combine(d.FullName, "Resources", "MyIni.txt");
                if (File.Exists(path)) return path;
            }
            return null;
        }

        // "name = value" lines as JWWW.MyIni reads them; '#' and ';' start comments.
        static Dictionary<string, string> ReadIni(string path)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.Length == 0 || line[0] == '#' || line[0] == ';' || equals < 0) continue;
                values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            return values;
        }
    }
}
