// The start: `dotnet run --project play [--prefs FILE] [--config-url URL]`, then one command a line on standard input.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        string prefs = "prefs.json";
        // Arguments are read in pairs, so an unknown flag is skipped with its value and a lone
        // last argument is ignored.
        for (int i = 0; i + 1 < args.Length; i += 2) {
            if (args[i] == "--prefs") prefs = args[i + 1];
            else if (args[i] == "--config-url") Constant.ConfigUrl = args[i + 1];
        }
        // Resolved to a full path now, against the current directory.
        PlayerPrefs.FilePath = Path.GetFullPath(prefs);
        Host.Start();
        Console.Write(Host.Screen());
        string line;
        // One command per line until standard input ends.
        while ((line = Console.ReadLine()) != null) {
            Console.WriteLine("> " + line);
            bool goOn;
            try {
                goOn = Host.Run(line);
            } catch (Exception e) {
                // Reflection wraps thrown errors, so the inner message is shown; the full trace
                // goes to standard error and the loop goes on.
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                Console.Error.WriteLine(e);
                goOn = true;
            }
            if (!goOn) break;
            Console.Write(Host.Screen());
        }
        // Runs after quit or end of input alike.
        Engine.Broadcast("OnApplicationQuit");
    }
}
