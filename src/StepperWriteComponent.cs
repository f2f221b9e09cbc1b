/*
 * Grasshopper component that drives one stepper axis per solve by sending up to four commands in a
 * fixed order. It sends STEPCFG when axis, mode or pins change, STEPEN when the enable state or
 * axis changes, and STEPSTOP on a rising edge of Stop. It sends STEPMOV either on a rising edge of
 * Trig or, with Trig unwired, when steps, speed or axis change. Each section compares against
 * fields remembered from earlier successful sends. Tx shows the last command written in this
 * solve, falling back to one from an earlier solve.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Penguino
{
    public class StepperWriteComponent : GH_Component
    {
        private string _lastTx = "";
        private int _lastAxis = int.MinValue;
        private int _lastMode = int.MinValue;
        /// <summary>
        /// Last pins sent in STEPCFG, starting at int.MinValue before any send.
        /// </summary>
        private int _lastP1 = int.MinValue, _lastP2 = int.MinValue, _lastP3 = int.MinValue, _lastP4 = int.MinValue;
        private bool _lastEnable = false;

        /// <summary>
        /// Last steps and speed sent in STEPMOV, compared only when Trig is unwired.
        /// </summary>
        private int _lastSteps = int.MinValue;
        private int _lastSpeed = int.MinValue;

        private bool _lastStop = false;

        /// <summary>
        /// Set by any successful send. On the first solve, axisChanged is already true because
        /// _lastAxis starts at int.MinValue and axis is clamped to 0..11. As a result, ENABLE and
        /// data change MOVE still fire even though CFG has just set this flag.
        /// </summary>
        private bool _sentOnce = false;
        private bool _lastTrig = false;

        public StepperWriteComponent()
          : base("Stepper Write", "Stepper",
                 "Multi-axis stepper command (ESP32 recommended).\n" +
                 "Sends:\n" +
                 "  STEPCFG,axis,mode,p1,p2,p3,p4\n" +
                 "  STEPEN,axis,0|1\n" +
                 "  STEPMOV,axis,steps,speed\n" +
                 "  STEPSTOP,axis",
                 "Penguino", "Stepper")
        { }

        public override Guid ComponentGuid => new Guid("0D0BAE6D-1DF7-4D8B-9E75-2E2A8B6C9A11");

        protected override Bitmap Icon => IconLoader.Load("stepper_write.png");


        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGenericParameter("Link", "L", "PenguinoHandle from Connect Serial", GH_ParamAccess.item);

            p.AddIntegerParameter("Axis", "ID", "Axis ID (0..11). Use a unique ID per stepper.", GH_ParamAccess.item, 0);
            p.AddIntegerParameter("Mode", "M",
                "0=STEP/DIR (DM542/TB6600/A4988/DRV8825)\n" +
                "1=ULN2003 (28BYJ-48)\n" +
                "2=L298N (4-wire bipolar)\n" +
                "(For DM542 use Mode 0)",
                GH_ParamAccess.item, 0);

            p.AddIntegerParameter("P1", "P1", "Pin 1: STEP or IN1", GH_ParamAccess.item, 18);
            p.AddIntegerParameter("P2", "P2", "Pin 2: DIR  or IN2", GH_ParamAccess.item, 19);
            p.AddIntegerParameter("P3", "P3", "Pin 3: EN   or IN3 (use -1 if EN not used in Mode 0)", GH_ParamAccess.item, -1);
            p.AddIntegerParameter("P4", "P4", "Pin 4: (unused for Mode 0) or IN4", GH_ParamAccess.item, -1);

            p.AddIntegerParameter("Steps", "S", "Steps to move (can be negative).", GH_ParamAccess.item, 0);
            p.AddIntegerParameter("Speed", "V", "Speed in steps/sec (Arduino generates timing).", GH_ParamAccess.item, 800);
            p.AddBooleanParameter("Enable", "E", "Enable driver / coils", GH_ParamAccess.item, true);

            p.AddBooleanParameter("Trig", "T",
                "If connected: send motion on rising edge only.\n" +
                "If not: send on change.",
                GH_ParamAccess.item, false);

            p.AddBooleanParameter("Stop", "Stop", "If connected: send STEPSTOP on rising edge.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Tx", "Tx", "Last command sent", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            IPenguino link = null;

            int axis = 0;
            int mode = 0;

            int p1 = 18, p2 = 19, p3 = -1, p4 = -1;

            int steps = 0;
            int speed = 800;
            bool enable = true;

            bool trig = false;
            bool stop = false;

            if (!da.GetData(0, ref link) || link == null || !link.IsConnected)
            {
                da.SetData(0, "");
                return;
            }

            da.GetData(1, ref axis);
            da.GetData(2, ref mode);

            da.GetData(3, ref p1);
            da.GetData(4, ref p2);
            da.GetData(5, ref p3);
            da.GetData(6, ref p4);

            da.GetData(7, ref steps);
            da.GetData(8, ref speed);
            da.GetData(9, ref enable);

            // clamp
            if (axis < 0) axis = 0;
            // Axis is clamped to 0..11, so 15 becomes 11. Pins and steps are sent as given.
            if (axis > 11) axis = 11;

            if (mode < 0) mode = 0;
            if (mode > 2) mode = 2;

            if (speed < 1) speed = 1;
            // Speed is clamped to 1..20000 steps/sec, so 0 becomes 1 and 50000 becomes 20000.
            if (speed > 20000) speed = 20000;

            // Wiring, not value, picks the move mode: an unwired Trig means STEPMOV is sent on
            // data change.
            bool trigConnected = Params.Input[10].Sources.Count > 0;   // Trig index = 10
            if (trigConnected) da.GetData(10, ref trig);

            bool stopConnected = Params.Input[11].Sources.Count > 0;   // Stop index = 11
            // Stop is read only when wired. When unwired, STEPSTOP is never sent and _lastStop
            // keeps its old value.
            if (stopConnected) da.GetData(11, ref stop);

            string tx = "";

            // -------- 1) CFG (send on change) --------
            // Taken before the config stores the axis, so a new axis is also enabled and moved.
            bool axisChanged = axis != _lastAxis;
            bool cfgChanged =
                (!_sentOnce) ||
                axisChanged ||
                (mode != _lastMode) ||
                (p1 != _lastP1) ||
                (p2 != _lastP2) ||
                (p3 != _lastP3) ||
                (p4 != _lastP4);

            if (cfgChanged)
            {
                tx = $"STEPCFG,{axis},{mode},{p1},{p2},{p3},{p4}";
                // On failure nothing is stored, so the same config still compares as changed and
                // is resent on the next solve.
                if (!TrySend(link, tx)) tx = "";
                else
                {
                    _lastAxis = axis; _lastMode = mode;
                    _lastP1 = p1; _lastP2 = p2; _lastP3 = p3; _lastP4 = p4;
                    _sentOnce = true;
                }
            }

            // -------- 2) ENABLE (send on change) --------
            bool enChanged = (!_sentOnce) || (enable != _lastEnable) || axisChanged;
            if (enChanged)
            {
                // Example: axis 2 with Enable true gives STEPEN,2,1.
                tx = $"STEPEN,{axis},{(enable ? 1 : 0)}";
                if (!TrySend(link, tx)) tx = "";
                else
                {
                    // The enable state is remembered for the component as a whole, not per axis,
                    // so switching axis resends it through axisChanged.
                    _lastEnable = enable;
                    _sentOnce = true;
                }
            }

            // -------- 3) STOP (rising edge only, if Stop connected) --------
            if (stopConnected)
            {
                if (stop && !_lastStop)
                {
                    tx = $"STEPSTOP,{axis}";
                    if (!TrySend(link, tx)) tx = "";
                }
                // Updated on every solve while Stop is wired, even when the send failed, so a
                // failed stop needs a new rising edge.
                _lastStop = stop;
            }

            // -------- 4) MOVE --------
            bool shouldSendMove = false;

            if (trigConnected)
            {
                if (trig && !_lastTrig) shouldSendMove = true;
                _lastTrig = trig;
            }
            else
            {
                // Without Trig, any change to Steps or Speed resends STEPMOV, while unchanged
                // values do not repeat the move.
                shouldSendMove = (!_sentOnce) || (steps != _lastSteps) || (speed != _lastSpeed) || axisChanged;
            }

            if (shouldSendMove)
            {
                // Example: axis 0, steps -400 and speed 800 give STEPMOV,0,-400,800; negative
                // steps are sent unchanged.
                tx = $"STEPMOV,{axis},{steps},{speed}";
                if (!TrySend(link, tx)) tx = "";
                else
                {
                    _lastSteps = steps; _lastSpeed = speed;
                    _sentOnce = true;
                }
            }

            // Each section overwrites tx, so when CFG, EN and MOV all succeed in one solve, the
            // output shows the STEPMOV line.
            if (!string.IsNullOrEmpty(tx)) _lastTx = tx;
            da.SetData(0, _lastTx);
        }

        /// <summary>
        /// Returns false instead of throwing so each section can skip storing its state; the
        /// warning carries the exception message.
        /// </summary>
        private bool TrySend(IPenguino link, string cmd)
        {
            try { link.SendLine(cmd); return true; }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Send failed: " + ex.Message);
                return false;
            }
        }
    }
}
