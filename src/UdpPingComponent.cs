/*
 * Grasshopper component that tests a UDP peer with a blocking round trip on every solve: it sends
 * the message plus a newline, waits for one datagram and reports it. A fresh UdpClient is created
 * and disposed each solve, so the reply must come back to the port that send used. Socket errors,
 * including a receive timeout, give Alive false with no message. Other exceptions, such as a
 * malformed IP, also add an error message.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using Grasshopper.Kernel;

namespace Penguino
{
    public class UdpPingComponent : GH_Component
    {
        public UdpPingComponent()
          : base("UDP Ping", "UDPPing",
                 "Send a ping packet and wait for a reply (tests ESP32 UDP bridge).",
                 "Penguino", "Debug")
        { }

        public override Guid ComponentGuid => new Guid("B1E3F6A0-3B6A-4F9B-8B75-1F0D4D1D8B77");

        protected override Bitmap Icon => IconLoader.Load("udp_ping.png");


        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("IP", "IP", "ESP32 IP address", GH_ParamAccess.item, "192.168.1.50");
            p.AddIntegerParameter("Port", "P", "UDP port", GH_ParamAccess.item, 4210);
            p.AddIntegerParameter("TimeoutMs", "T", "Receive timeout (ms)", GH_ParamAccess.item, 300);
            p.AddTextParameter("Message", "M", "Ping message", GH_ParamAccess.item, "PING");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddBooleanParameter("Alive", "A", "True if a reply was received", GH_ParamAccess.item);
            p.AddTextParameter("Reply", "R", "Reply text", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string ip = "192.168.1.50";
            int port = 4210;
            int timeoutMs = 300;
            string msg = "PING";

            da.GetData(0, ref ip);
            da.GetData(1, ref port);
            da.GetData(2, ref timeoutMs);
            da.GetData(3, ref msg);

            bool alive = false;
            string reply = "";

            try
            {
                using (var udp = new UdpClient())
                {
                    // The timeout is at least 10 ms, so 0 or -5 become 10. Receive blocks this
                    // solve for up to that long.
                    udp.Client.ReceiveTimeout = Math.Max(10, timeoutMs);

                    var remote = new IPEndPoint(IPAddress.Parse(ip), port);
                    var data = System.Text.Encoding.UTF8.GetBytes(msg + "\n");

                    udp.Send(data, data.Length, remote);

                    IPEndPoint any = null;
                    // Accepts the first datagram from any sender, not only the pinged address, and
                    // fills any with the sender's endpoint.
                    var recv = udp.Receive(ref any);
                    // Only CR and LF are trimmed from the ends, so OK\r\n becomes OK.
                    reply = System.Text.Encoding.UTF8.GetString(recv).Trim('\r', '\n');
                    alive = true;
                }
            }
            catch (SocketException)
            {
                // timeout / no reply
                alive = false;
                reply = "";
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                alive = false;
                reply = "";
            }

            da.SetData(0, alive);
            da.SetData(1, reply);
        }
    }
}
