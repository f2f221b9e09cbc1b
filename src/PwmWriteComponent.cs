/*
 * Sends PWM,pin,duty with duty clamped to 0..255. It uses the same two rules as digital write:
 * with Trig wired, it sends only on a false-to-true edge. Without Trig, it sends on the first
 * solve and whenever pin or clamped duty differ from the last successful send. The Tx output keeps
 * the last successful command across solves that send nothing.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Penguino
{
    public class PwmWriteComponent : GH_Component
    {
        // Change detection
        private string _lastTx = "";
        /// <summary>
        /// int.MinValue together with _sentOnce makes the first change-mode solve send.
        /// </summary>
        private int _lastPin = int.MinValue;
        private int _lastPwm = int.MinValue;
        private bool _sentOnce = false;

        // Trig mode
        private bool _lastTrig = false;

        public PwmWriteComponent()
            : base("PWM Write", "PWM",
                   "AnalogWrite/PWM output. Sends: PWM,pin,0-255",
                   "Penguino", "IO")
        { }

        public override Guid ComponentGuid =>
            new Guid("4C0F1D2A-9A93-4C67-98C8-0C9B3D9F7A55");

        protected override Bitmap Icon => IconLoader.Load("pwm_write.png");

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGenericParameter("Link", "L", "PenguinoHandle from Connect Serial", GH_ParamAccess.item);
            p.AddIntegerParameter("Pin", "P", "PWM-capable pin (e.g., 3,5,6,9,10,11 on UNO)", GH_ParamAccess.item, 9);
            p.AddIntegerParameter("PWM", "W", "0..255 (0=off, 255=full)", GH_ParamAccess.item, 0);

            // Trig: dual mode (connected => edge-trigger, not connected => send on change)
            p.AddBooleanParameter("Trig", "T",
                "If connected: send on rising edge only (False→True). If not connected: send on change.",
                GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Tx", "Tx", "Last command sent", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            IPenguino link = null;
            int pin = 9;
            int pwm = 0;
            bool trig = false;

            if (!da.GetData(0, ref link) || link == null || !link.IsConnected)
            {
                da.SetData(0, "");
                return;
            }

            da.GetData(1, ref pin);
            da.GetData(2, ref pwm);
            // Clamped before the change test, so 300 and 400 both become 255 and count as
            // unchanged.
            if (pwm < 0) pwm = 0;
            if (pwm > 255) pwm = 255;

            bool trigConnected = (Params.Input[3].Sources.Count > 0);
            if (trigConnected)
                da.GetData(3, ref trig);

            string cmd = "";

            // ---- MODE SELECTION ----
            bool sendIt = false;

            // In Trig mode, pin or duty changes between edges are not sent. They go out with the
            // next edge.
            if (trigConnected)
            {
                // Trig mode: only send on rising edge False -> True
                if (trig && !_lastTrig)
                    sendIt = true;

                // Updated on every Trig-mode solve so the next rising edge can be seen.
                _lastTrig = trig;
            }
            else
            {
                // No Trig: send only when changed
                sendIt = !(_sentOnce && pin == _lastPin && pwm == _lastPwm);
            }
            // -----------------------

            if (sendIt)
            {
                // Example: pin 9 with PWM 300 is clamped and sent as "PWM,9,255".
                cmd = $"PWM,{pin},{pwm}";
                try
                {
                    link.SendLine(cmd);
                    _lastPin = pin;
                    _lastPwm = pwm;
                    _sentOnce = true;
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Send failed: " + ex.Message);
                    // Cleared so Tx keeps the previous successful command. The change state is
                    // untouched, so change mode retries next solve.
                    cmd = "";
                }
            }

            if (!string.IsNullOrEmpty(cmd))
                _lastTx = cmd;

            da.SetData(0, _lastTx);
        }
    }
}
