/*
 * Grasshopper component that sends one CSMOVE command for each rising edge of its Trig input.
 * SolveInstance reads and clamps the inputs and compares Trig with the value kept from the
 * previous solve. Only on a false-to-true change does it send the text built by BuildCommand
 * through the link. The last sent command persists across solves, while the Sent flag is reset at
 * the start of every solve.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using System.Globalization;

namespace Penguino
{
    public class Servo360MoveComponent : GH_Component
    {
        /// <summary>
        /// _lastTrig holds Trig from the previous solve; _lastTx keeps the last command sent, so
        /// the Tx output repeats it on later solves.
        /// </summary>
        private bool _lastTrig = false;
        private string _lastTx = "";
        private bool _sentThisSolve = false;

        public Servo360MoveComponent()
          : base("Servo 360 Move", "S360",
                 "Send a one-shot motion command for a 360 continuous servo. Uses rising-edge trigger logic and works with Serial or UDP Link.",
                 "Penguino", "Servo")
        { }

        public override Guid ComponentGuid => new Guid("8A7E8B14-4F43-4C55-9C73-53E89E5B7D41");

        protected override Bitmap Icon => IconLoader.Load("servo_360_move.png");

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGenericParameter("Link", "L", "PenguinoHandle from Connect Serial or Connect UDP.", GH_ParamAccess.item);
            p.AddIntegerParameter("Pin", "P", "Servo pin.", GH_ParamAccess.item, 4);
            p.AddIntegerParameter("Dir", "D", "Direction. Use +1 or -1.", GH_ParamAccess.item, 1);
            p.AddNumberParameter("Amount", "A", "Motion amount. Meaning depends on Unit.", GH_ParamAccess.item, 90.0);
            p.AddIntegerParameter("Unit", "U", "0 = milliseconds, 1 = estimated degrees.", GH_ParamAccess.item, 1);
            p.AddNumberParameter("Speed", "S", "Servo speed from 0 to 100.", GH_ParamAccess.item, 70.0);
            p.AddNumberParameter("Calib", "C", "Calibration value, e.g. ms/deg when Unit = 1.", GH_ParamAccess.item, 5.5);
            p.AddBooleanParameter("Trig", "T", "Send on rising edge.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Tx", "Tx", "Last transmitted command.", GH_ParamAccess.item);
            p.AddBooleanParameter("Sent", "S", "True only when a command was sent this solve.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            _sentThisSolve = false;

            IPenguino link = null;
            int pin = 4;
            int dir = 1;
            double amount = 90.0;
            int unit = 1;
            double speed = 70.0;
            double calib = 5.5;
            bool trig = false;

            // When Link has no value, nothing is output and the edge state is not updated, so a
            // later solve with a Link compares against the older Trig.
            if (!da.GetData(0, ref link)) return;
            da.GetData(1, ref pin);
            da.GetData(2, ref dir);
            da.GetData(3, ref amount);
            da.GetData(4, ref unit);
            da.GetData(5, ref speed);
            da.GetData(6, ref calib);
            da.GetData(7, ref trig);

            if (pin < 0) pin = 0;
            // Dir collapses to -1 or +1: 0 and any positive value become 1, and -3 becomes -1.
            if (dir < 0) dir = -1; else dir = 1;
            if (amount < 0.0) amount = Math.Abs(amount);
            // Any unit other than 0 is treated as 1 (estimated degrees).
            if (unit != 0) unit = 1;
            if (speed < 0.0) speed = 0.0;
            if (speed > 100.0) speed = 100.0;
            if (calib < 0.0) calib = 0.0;

            // A rising edge is Trig true now and false on the previous solve, so holding Trig true
            // sends only once.
            var rising = trig && !_lastTrig;

            if (rising)
            {
                if (link == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Link is null.");
                }
                else if (!link.IsConnected)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Link is not connected.");
                }
                else
                {
                    var cmd = BuildCommand(pin, dir, amount, unit, speed, calib);

                    try
                    {
                        link.SendLine(cmd);   // works for both SerialPenguino and UdpPenguino
                        _lastTx = cmd;
                        _sentThisSolve = true;
                    }
                    catch (Exception ex)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Send failed: " + ex.Message);
                    }
                }
            }

            // Updated even when the link is null or the send fails, so a failed edge is not
            // retried until Trig goes false and then true again.
            _lastTrig = trig;

            da.SetData(0, _lastTx);
            da.SetData(1, _sentThisSolve);
        }

        private string BuildCommand(int pin, int dir, double amount, int unit, double speed, double calib)
        {
            // Invariant culture keeps the decimal separator a dot, and numbers round to at most
            // three decimals. For example, pin 4, dir -1, amount 90, unit 1, speed 70 and calib
            // 5.5 give CSMOVE,4,-1,90,1,70,5.5.
            return string.Format(CultureInfo.InvariantCulture,
                "CSMOVE,{0},{1},{2:0.###},{3},{4:0.###},{5:0.###}",
                pin, dir, amount, unit, speed, calib);
        }
    }
}
