// Starts the game as the Unity player would and plays it from standard input, one command a line:
//   dotnet run --project examples/Play -- DATA_DIR
// End of input acts as quit.
using System;
using System.IO;

namespace Play
{
    public static class Program
    {
        public static int Main(string[] _args)
        {
            string dataDir = _args.Length > 0 ? _args[0] : Path.Combine(Path.GetTempPath(), "carmerger-play");
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Host host = new Host(dataDir);
            Console.WriteLine("Car merger started, data in " + host.DataDir + ". Commands: show, tap NAME, touch NAME, drag FROM TO, wait SECONDS, pause, resume, answer TEXT, quit");
            string line;
            while (!host.HasQuit && (line = Console.ReadLine()) != null)
            {
                string output = host.Execute(line);
                if (output.Length > 0)
                {
                    Console.WriteLine(output);
                }
            }
            if (!host.HasQuit)
            {
                Console.WriteLine(host.Execute("quit"));
            }
            return 0;
        }
    }
}
