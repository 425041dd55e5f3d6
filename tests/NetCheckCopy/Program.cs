using System;
using System.Globalization;
using System.Net;
using System.Threading;
using CymeTec;

namespace NetCheckCopy
{
    /// <summary>
    /// Usage: NetCheckCopy appGuid serialNumber majorVersion userLimit broadcastAddress seconds
    /// Runs the network copy limit for the given time, or until NetEvent fires, and prints the
    /// event's message.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            ManualResetEvent raised = new ManualResetEvent(false);
            NetCheck.NetEvent += (sender, e) =>
            {
                Console.WriteLine("NetEvent: " + e.Message);
                raised.Set();
            };
            NetCheck.BroadcastAddress = IPAddress.Parse(args[4]);
            NetCheck.NetCheckInit(Guid.Parse(args[0]), uint.Parse(args[1], CultureInfo.InvariantCulture),
                byte.Parse(args[2], CultureInfo.InvariantCulture), uint.Parse(args[3], CultureInfo.InvariantCulture));
            raised.WaitOne(TimeSpan.FromSeconds(double.Parse(args[5], CultureInfo.InvariantCulture)));
            NetCheck.NetCheckTerm();
            Console.WriteLine("Done");
            return 0;
        }
    }
}
