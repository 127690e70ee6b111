// Stand-in for Photon's cloud: runs the relay on loopback at the port named by PHOTON_SERVER.
using System;
using System.Threading;

namespace PhotonServer
{
    internal static class Program
    {
        private static void Main()
        {
            string address = Environment.GetEnvironmentVariable("PHOTON_SERVER");
            int port = string.IsNullOrEmpty(address) ? 5055 : int.Parse(address.Substring(address.LastIndexOf(':') + 1));
            var relay = new Relay(port);
            relay.Start();
            Console.WriteLine("Relay listening on 127.0.0.1:" + relay.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
