// Stand-in for the phone's platform: the program that runs the app with its text screen on standard input and output.
using System;
using System.Collections.Generic;
using System.IO;

namespace MELREVIO.Host
{
    public static class Program
    {
        /// <summary>
        /// MELREVIO.Host [--data DIR] [KEY=VALUE ...]: starts the app, prints its screen, then runs
        /// commands from standard input until quit or the end of the input, then sends the app to sleep.
        /// </summary>
        public static int Main(string[] args)
        {
            string dataDir = Path.Combine(Environment.CurrentDirectory, "data");
            var settings = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                    dataDir = args[++i];
                else if (args[i].Contains("="))
                    settings.Add(args[i]);
                else
                {
                    Console.Error.WriteLine("usage: MELREVIO.Host [--data DIR] [KEY=VALUE ...]");
                    return 2;
                }
            }
            using (var phone = Phone.Start(dataDir, settings.ToArray()))
            {
                Console.WriteLine(string.Join("\n", phone.Screen()));
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "quit")
                        break;
                    Console.WriteLine();
                    Console.WriteLine("> " + line.Trim());
                    Console.WriteLine(phone.Do(line));
                }
                // Leaving the app sends it to sleep, as a phone does.
                phone.Sleep();
            }
            return 0;
        }
    }
}
