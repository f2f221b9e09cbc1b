/*
 * Grasshopper component that sends SERVO,pin,angle with the angle clamped to 0..180. Each solve
 * picks one of two modes by whether anything is wired into Trig. With a wire, it sends on a
 * false-to-true edge of Trig. Without one, it sends on the first solve and whenever pin or angle
 * differs from the last sent values. _lastTx keeps the last successful command so the output holds
 * it between sends.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Penguino
{
    public class ServoWriteComponent : GH_Component
    {
        private string _lastTx = "";
        /// <summary>
        /// int.MinValue marks that no command has been sent yet, and _sentOnce also forces the
        /// first send in data change mode.
        /// </summary>
        private int _lastPin = int.MinValue;
        private int _lastAngle = int.MinValue;

        private bool _sentOnce = false;
        private bool _lastTrig = false;

        public ServoWriteComponent()
          : base("Servo Write", "Servo",
                 "Set a servo angle. Sends: SERVO,pin,0-180",
                 "Penguino", "Servo")
        { }

        public override Guid ComponentGuid => new Guid("E2F0B0B3-8E8C-4D92-9B2B-4B1E4F5A6C21");

        protected override Bitmap Icon => IconLoader.Load("servo_write.png");

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGenericParameter("Link", "L", "PenguinoHandle from Connect Serial", GH_ParamAccess.item);
            p.AddIntegerParameter("Pin", "P", "Servo signal pin (e.g., 9).", GH_ParamAccess.item, 9);
            p.AddIntegerParameter("Angle", "A", "Angle 0..180", GH_ParamAccess.item, 90);
            p.AddBooleanParameter("Trig", "T", "If connected: send on rising edge only. If not: send on change.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Tx", "Tx", "Last command sent", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            IPenguino link = null;
            int pin = 9;
            int angle = 90;
            bool trig = false;

            if (!da.GetData(0, ref link) || link == null || !link.IsConnected)
            {
                da.SetData(0, "");
                return;
            }

            da.GetData(1, ref pin);
            da.GetData(2, ref angle);

            if (angle < 0) angle = 0;
            if (angle > 180) angle = 180;

            // This checks wiring, not value: an unwired Trig left at its default false selects
            // data change mode.
            bool trigConnected = Params.Input[3].Sources.Count > 0;
            if (trigConnected) da.GetData(3, ref trig);

            string tx = "";
            bool shouldSend = false;

            if (trigConnected)
            {
                if (trig && !_lastTrig) shouldSend = true;
                // _lastTrig only advances while Trig is wired, so after rewiring, the value stored
                // earlier decides whether the first solve counts as an edge.
                _lastTrig = trig;
            }
            else
            {
                // data change mode
                shouldSend = (!_sentOnce) || (pin != _lastPin) || (angle != _lastAngle);
            }

            if (shouldSend)
            {
                tx = $"SERVO,{pin},{angle}";
                try
                {
                    link.SendLine(tx);
                    // Stored only after a successful send, so in data change mode a failed send is
                    // retried on the next solve.
                    _lastPin = pin;
                    _lastAngle = angle;
                    _sentOnce = true;
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Send failed: " + ex.Message);
                    tx = "";
                }
            }

            if (!string.IsNullOrEmpty(tx)) _lastTx = tx;
            da.SetData(0, _lastTx);
        }
    }
}
