// Starts the game: dotnet run --project example -- [--server] [--tutorial] [--fresh]
// then reads commands on standard input, one a line: frames N, click <path> [n], tap <path> [n],
// drag <path> [n] to <path> [n], scroll <n>, slide <path> <value>, key escape, show, quit.
using System;
using System.Linq;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var host = new Host(args.Contains("--server"), args.Contains("--tutorial"), args.Contains("--fresh")))
            {
                host.Run("frames 150");
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.Trim().Length > 0 && !host.Run(line))
                    {
                        Console.WriteLine("? " + line);
                    }
                }
            }
        }
    }
}
