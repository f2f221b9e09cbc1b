/*
 * Holds one serial link for the canvas and hands it to other components through the Link output.
 * Each solve compares the Connect toggle, port and baud with the previous solve and rebuilds the
 * link only when one of them changed or the link is missing or not connected. Every line the link
 * receives schedules a recompute on the UI thread, so Connected and LastReceived follow incoming
 * data. Turning Connect off, a failed connect, or removing the component all go through
 * DisposeLink.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino;

namespace Penguino
{
    public class ConnectSerialComponent : GH_Component
    {
        /// <summary>
        /// Null while disconnected. Downstream components get this same object through the Link
        /// output.
        /// </summary>
        private IPenguino _link = null;

        /// <summary>
        /// Input snapshot from the previous solve, read by needsReconnect. _lastCom and _lastBaud
        /// are written only after a link was built.
        /// </summary>
        private bool _lastConnect = false;
        private string _lastCom = "";
        private int _lastBaud = 0;

        public ConnectSerialComponent()
            : base("Connect Serial", "ConnS",
                   "Connect to an Penguino over Serial and output a Link handle.",
                   "Penguino", "Connect")
        { }

        public override Guid ComponentGuid =>
            new Guid("C64D8B2C-6E8A-4F0E-AF18-3E5F8E2B9F21");

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddBooleanParameter("Connect", "C", "Connect/Disconnect", GH_ParamAccess.item, false);
            p.AddTextParameter("COM", "COM", "Port name e.g. COM7", GH_ParamAccess.item, "COM7");
            p.AddIntegerParameter("Baud", "B", "Baud rate e.g. 115200", GH_ParamAccess.item, 115200);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddGenericParameter("Link", "L", "PenguinoHandle object", GH_ParamAccess.item);
            p.AddBooleanParameter("Connected", "Ok", "Is connected", GH_ParamAccess.item);
            p.AddTextParameter("LastReceived", "Rx", "Last received line", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            bool doConnect = false;
            string com = "COM7";
            int baud = 115200;

            da.GetData(0, ref doConnect);
            da.GetData(1, ref com);
            da.GetData(2, ref baud);

            // Example: Connect stays true and COM changes from COM7 to COM3, so com != _lastCom
            // and the link is rebuilt on COM3. A false-to-true flip of Connect also forces a
            // rebuild through !_lastConnect, even when port and baud match.
            bool needsReconnect =
                doConnect && ((_link == null || !_link.IsConnected) || com != _lastCom || baud != _lastBaud || !_lastConnect);

            if (!doConnect)
            {
                DisposeLink();
            }
            else if (needsReconnect)
            {
                // The old link is released first, so the component never holds two links and the
                // old handler is detached.
                DisposeLink();

                try
                {
                    _link = new SerialPenguino(com, baud);

                    // Force canvas refresh (and keep the last-received output updated)
                    _link.LineReceived += OnLine;

                    _lastCom = com;
                    _lastBaud = baud;
                }
                catch (Exception ex)
                {
                    // The error shows on the component. The link is cleared so the outputs report
                    // not connected, and the next solve tries again.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Connect failed: " + ex.Message);
                    DisposeLink();
                }
            }

            // Recorded after the branch so the next solve can detect a false-to-true flip of
            // Connect.
            _lastConnect = doConnect;

            // When disconnected, the outputs are a null link, false and empty text.
            da.SetData(0, _link);
            da.SetData(1, _link != null && _link.IsConnected);
            da.SetData(2, _link != null ? _link.LastLine : "");
        }

        /// <summary>
        /// The line itself is not used, because SolveInstance reads LastLine from the link.
        /// Exceptions are swallowed so a failed refresh request does not escape into the code that
        /// raised the event.
        /// </summary>
        private void OnLine(string line)
        {
            try
            {
                RhinoApp.InvokeOnUiThread(new Action(() => ExpireSolution(true)));
            }
            catch { }
        }

        /// <summary>
        /// OnLine is detached before Dispose. Each step swallows its own exception, so _link always
        /// ends up null.
        /// </summary>
        private void DisposeLink()
        {
            if (_link != null)
            {
                try { _link.LineReceived -= OnLine; } catch { }
                try { _link.Dispose(); } catch { }
                _link = null;
            }
        }

        /// <summary>
        /// Releases the link when the component is deleted from the canvas.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            DisposeLink();
            base.RemovedFromDocument(document);
        }

        protected override Bitmap Icon => IconLoader.Load("connect_serial.png");
    }
}
