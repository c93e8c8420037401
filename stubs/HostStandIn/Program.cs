/*
 * Stand-in for the host server and its administration client: not the real host. Seeds the host's objects,
 * starts the service's server component as DeviceService.ConnectAndStartProcess does, then runs the commands
 * typed on standard input (type help) until stop or the end of the input.
 *
 *   mono HostStandIn.exe [--seed seed.json]
 */
using System;
using System.IO;

namespace HostStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            if (args.Length == 2 && args[0] == "--seed")
            {
                seed = args[1];
            }
            else if (args.Length != 0)
            {
                Console.Error.WriteLine("usage: HostStandIn.exe [--seed FILE]");
                return 2;
            }

            var host = new StandInHost();
            host.Seed(seed);
            if (!host.Start())
            {
                Console.Error.WriteLine("Could not connect to the host server.");
                return 1;
            }

            Console.WriteLine("type help for the commands");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "stop")
            {
                try
                {
                    var answer = host.Execute(line);
                    if (answer.Length > 0)
                    {
                        Console.WriteLine(answer);
                    }
                }
                catch (Exception error)
                {
                    Console.WriteLine(error.Message);
                }
            }

            host.Stop();
            Console.WriteLine("stopped");
            return 0;
        }
    }
}
