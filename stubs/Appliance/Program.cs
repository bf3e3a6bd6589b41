// Stand-in for the storage appliance, not the real device. It serves the HTTP CGI interface the
// plug-in calls, keeps its state in memory, and optionally answers UDP discovery.
using System;
using System.Threading;

namespace ApplianceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ApplianceOptions options;
            try
            {
                options = ApplianceOptions.Parse(args);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: Appliance.exe --port N [--address IP] [--model NAME] [--internal-model NAME] [--fw X.Y.Z]");
                Console.Error.WriteLine("       [--user NAME] [--password PW] [--hostname NAME] [--nfs on|off] [--iscsi on|off] [--no-hal] [--discovery]");
                return 2;
            }
            var server = new ApplianceServer(options);
            server.Start();
            Console.WriteLine("appliance stand-in {0} fw {1} listening on {2}:{3}{4}", options.Model, options.Firmware,
                options.Address, server.Port, options.Discovery ? " (discovery on UDP 8097)" : "");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
