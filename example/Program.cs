using System;
using System.IO;
using UnityEngine;

namespace DradeNor.Example
{
    /// <summary>
    /// Starts the game and plays the commands in the file named on the command line, or on
    /// standard input without one, until they end, `quit`, or the game quits.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length > 1)
            {
                Console.Error.WriteLine("usage: Example [COMMAND-FILE]");
                return 2;
            }

            TextReader input;
            try
            {
                input = args.Length == 1 ? new StreamReader(args[0]) : Console.In;
            }
            catch (IOException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }

            using (input)
            {
                Game.Boot();

                string line;
                while (!Game.Ended && (line = input.ReadLine()) != null)
                {
                    string command = line.Trim();
                    if (command.Length == 0 || command.StartsWith("#", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    Console.WriteLine("> " + command);
                    try
                    {
                        Game.Do(command);
                    }
                    catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
                    {
                        Console.WriteLine("! " + e.Message);
                    }
                }
            }

            if (EngineLoop.QuitRequested)
            {
                Console.WriteLine("[the game quit]");
            }
            return 0;
        }
    }
}
