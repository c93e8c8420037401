/*
 * Stand-in for the alarm panel device: not the real panel. Starts one StandInPanel from the
 * command line and runs the commands typed on standard input.
 *
 *   mono PanelStandIn.exe [--address 127.0.0.1] [--port 3001] [--panel-id 1] [--password 1234]
 *                         [--data panel.json] [--driver ats.classic.drv]
 */
using System;
using System.IO;
using System.Threading;

namespace PanelStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = new StandInSettings();
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "panel.json");
            try
            {
                for (int i = 0; i < args.Length; i += 2)
                {
                    string value = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException("no value for " + args[i]);
                    switch (args[i])
                    {
                        case "--address": settings.Address = value; break;
                        case "--port": settings.Port = int.Parse(value); break;
                        case "--panel-id": settings.PanelId = int.Parse(value); break;
                        case "--password": settings.Password = value; break;
                        case "--data": data = value; break;
                        case "--driver": settings.DriverPath = value; break;
                        default: throw new ArgumentException("unknown option " + args[i]);
                    }
                }
            }
            catch (Exception error) when (error is ArgumentException || error is FormatException)
            {
                Console.Error.WriteLine(error.Message);
                Console.Error.WriteLine("usage: PanelStandIn.exe [--address A] [--port N] [--panel-id N] [--password P] [--data FILE] [--driver FILE]");
                return 2;
            }

            using (var panel = new StandInPanel(settings, PanelContents.Load(data)))
            {
                panel.Start();
                Console.WriteLine("type help for the commands");
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    try
                    {
                        string answer = panel.Execute(line);
                        if (answer.Length > 0)
                            Console.WriteLine(answer);
                    }
                    catch (Exception error)
                    {
                        Console.WriteLine(error.Message);
                    }
                }
                // Without a console (standard input closed) the panel runs until it is killed.
                if (line == null)
                    Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
