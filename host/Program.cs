/*
 * Parses option pairs, then feeds standard input to a Session one line at a time until input ends
 * or a command reports that the game has quit; an unknown option returns exit code 2.
 */
using System;
using System.IO;

public static class Program {
    public static int Main(string[] args) {
        string data = "data", profile = null, scores = null;
        int level = 0;
        // Steps by two, so a last option left without a value is ignored.
        for (int i = 0; i + 1 < args.Length; i += 2) {
            switch (args[i]) {
                case "--data": data = args[i + 1]; break;
                case "--profile": profile = Path.GetFullPath(args[i + 1]); break;
                case "--scores": scores = args[i + 1]; break;
                case "--level": level = int.Parse(args[i + 1]); break;
                default: Console.Error.WriteLine("Unknown option " + args[i]); return 2;
            }
        }
        using (Session session = new Session(Path.GetFullPath(data), profile, scores, level)) {
            string line;
            while ((line = Console.ReadLine()) != null) {
                if (!session.Execute(line)) break;
            }
        }
        return 0;
    }
}
