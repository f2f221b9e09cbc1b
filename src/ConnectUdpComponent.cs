using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Penguino
{
    /// <summary>
    /// Owns the UDP link: it opens or reopens the link when Connect, IP or Port change, and
    /// disposes it when Connect turns false or the component is removed.
    /// </summary>
    public class ConnectUdpComponent : GH_Component
    {
        private UdpPenguino _link = null;

        private bool _lastConnect = false;
        private string _lastIp = "";
        private int _lastPort = 0;

        public ConnectUdpComponent()
            : base("Connect UDP", "ConnU",
                   "Connect to an Penguino over UDP (send-only) and output a Link handle.",
                   "Penguino", "Connect")
        { }

        public override Guid ComponentGuid =>
            new Guid("CCAA1BBF-397F-437D-B6A3-A540566CCCFC");

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddBooleanParameter("Connect", "C", "Connect/Disconnect", GH_ParamAccess.item, false);
            p.AddTextParameter("IP", "IP", "ESP32 IP address", GH_ParamAccess.item, "192.168.1.50");
            p.AddIntegerParameter("Port", "P", "UDP port", GH_ParamAccess.item, 4210);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddGenericParameter("Link", "L", "PenguinoHandle object", GH_ParamAccess.item);
            p.AddBooleanParameter("Connected", "Ok", "Is connected", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            bool doConnect = false;
            string ip = "192.168.1.50";
            int port = 4210;

            da.GetData(0, ref doConnect);
            da.GetData(1, ref ip);
            da.GetData(2, ref port);

            bool needsReconnect =
                doConnect && ((_link == null || !_link.IsConnected) || ip != _lastIp || port != _lastPort || !_lastConnect);

            if (!doConnect)
            {
                DisposeLink();
            }
            else if (needsReconnect)
            {
                DisposeLink();

                try
                {
                    // A malformed address throws here, before any socket is opened.
                    _link = new UdpPenguino(ip, port);

                    // Recorded only after the link opens, so a failed connect is retried on the
                    // next solve.
                    _lastIp = ip;
                    _lastPort = port;
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Connect failed: " + ex.Message);
                }
            }

            _lastConnect = doConnect;

            da.SetData(0, _link);
            da.SetData(1, _link != null && _link.IsConnected);
        }

        private void DisposeLink()
        {
            if (_link != null)
            {
                try { _link.Dispose(); } catch { }
                _link = null;
            }
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            DisposeLink();
            base.RemovedFromDocument(document);
        }

        protected override Bitmap Icon => IconLoader.Load("connect_udp.png");
    }
}
