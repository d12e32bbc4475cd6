// Starts the game: the save lives in the folder given by --data, ROPE_RACE_DATA, or one under the home folder.
using System;
using System.IO;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--data");
            string data = i >= 0 && i + 1 < args.Length ? args[i + 1]
                : Environment.GetEnvironmentVariable("ROPE_RACE_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".roperace");
            var session = new Session(data, Console.WriteLine);
            Console.WriteLine(Session.Help);
            string line;
            while ((line = Console.ReadLine()) != null && session.Run(line)) { }
        }
    }
}
