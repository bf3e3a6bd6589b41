// Stand-in for the storage appliance, not the real device: answers the plug-in's UDP discovery
// broadcast on port 8097 with one unicast datagram describing this stand-in.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ApplianceStandIn
{
    class Discovery
    {
        public const int DiscoveryPort = 8097;
        readonly ApplianceOptions _o;
        readonly IPAddress _address;
        Socket _socket;
        Thread _thread;
        volatile bool _running;

        public Discovery(ApplianceOptions o, string dataAddress)
        {
            _o = o;
            _address = IPAddress.Parse(dataAddress);
        }

        public void Start()
        {
            // Bound to 255.255.255.255, where the plug-in sends its request (on Linux a socket
            // bound there receives that broadcast), so a client on the same host keeps its own
            // <address>:8097. The reply is sent from a socket bound to the listen address.
            var bind = _address.Equals(IPAddress.Any) ? IPAddress.Any : IPAddress.Broadcast;
            if (Environment.OSVersion.Platform != PlatformID.Unix) bind = _address;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _socket.EnableBroadcast = true;
            _socket.Bind(new IPEndPoint(bind, DiscoveryPort));
            _running = true;
            _thread = new Thread(Loop) { IsBackground = true, Name = "appliance-discovery" };
            _thread.Start();
        }

        public void Stop()
        {
            _running = false;
            try { _socket.Close(); } catch { }
        }

        void Loop()
        {
            var buf = new byte[2048];
            while (_running)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = _socket.ReceiveFrom(buf, ref from); }
                catch { if (!_running) return; continue; }
                // The request is 16 bytes with command 1 (acquire server) at byte 10.
                if (n < 16 || buf[10] != 1) continue;
                var sender = ((IPEndPoint)from).Address;
                if (sender.Equals(_address)) continue;
                try
                {
                    using (var reply = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                    {
                        reply.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        reply.Bind(new IPEndPoint(_address, 0));
                        reply.SendTo(Packet(buf), new IPEndPoint(sender, DiscoveryPort));
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("appliance stand-in discovery: " + e.Message);
                }
            }
        }

        byte[] Packet(byte[] request)
        {
            var p = new List<byte> { 0x00, 0x08, 0x9B, 0x00, 0x00, 0x01 };        // MAC, not all zero
            for (int i = 6; i < 16; i++) p.Add(request[i]);                         // copy of the request header
            Tlv(p, 1, Encoding.ASCII.GetBytes(_o.Hostname));                        // server name
            Tlv(p, 2, FirmwareBytes(_o.Firmware));                                  // firmware
            Tlv(p, 73, Encoding.ASCII.GetBytes(_o.Model));                          // display model name
            // Extension: [0xCA][len][id 0x234, 4 bytes little-endian][vlen][value]: storage version 1.
            p.AddRange(new byte[] { 0xCA, 6, 0x34, 0x02, 0x00, 0x00, 1, 1 });
            int pad = Math.Max(0, 110 - p.Count - 2);
            Tlv(p, 9, Encoding.ASCII.GetBytes(new string('W', Math.Max(1, pad))));  // padding (workgroup)
            return p.ToArray();
        }

        static void Tlv(List<byte> p, byte tag, byte[] data)
        {
            p.Add(tag);
            p.Add((byte)data.Length);
            p.AddRange(data);
        }

        /// <summary>"4.2.0" gives {0x42, 254, '0'}: release and revision nibbles, then the build character.</summary>
        static byte[] FirmwareBytes(string fw)
        {
            var parts = fw.Split('.');
            int rel = parts.Length > 0 ? int.Parse(parts[0]) : 0;
            int rev = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            char build = parts.Length > 2 && parts[2].Length > 0 ? parts[2][0] : '0';
            return new byte[] { (byte)((rel << 4) | (rev & 0xF)), 254, (byte)build };
        }
    }
}
