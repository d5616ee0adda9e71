// Part of the stand-in for the handheld: the console that shows the app's page and takes the user's input.
// dotnet run --project stubs/Device -- --property IPAddress=127.0.0.1 [--property IPPort=6767]
using System;
using System.Collections.Generic;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var properties = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                var pair = i + 1 < args.Length && args[i] == "--property" ? args[++i].Split('=', 2) : null;
                if (pair == null || pair.Length != 2)
                {
                    Console.Error.WriteLine("usage: Device [--property Name=value ...]");
                    return 2;
                }
                properties[pair[0]] = pair[1];
            }

            // this handheld's saved server address is this machine unless one is given
            if (!properties.ContainsKey("IPAddress"))
                properties["IPAddress"] = "127.0.0.1";
            using var handheld = new Handheld(properties);
            Console.WriteLine(Handheld.Help);
            Console.Write(handheld.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    var said = handheld.Do(line);
                    if (said.Length > 0)
                        Console.WriteLine("! " + said);
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + (e.InnerException ?? e).Message);
                }
                Console.Write(handheld.Screen());
            }
            return 0;
        }
    }
}
