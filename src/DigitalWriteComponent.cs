/*
 * Sends DWRITE,pin,0|1 over the link, choosing a send rule each solve by whether Trig has a wire.
 * With a wire, only a false-to-true edge sends. Without one, the first solve sends, and so does
 * any solve where pin or value differs from the last successful send. The change fields update
 * only after SendLine returns, so in change mode a failed send is retried next solve. The output
 * repeats the last successful command even on solves that send nothing.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Penguino
{
    public class DigitalWriteComponent : GH_Component
    {
        // Change detection
        private string _lastTx = "";
        /// <summary>
        /// int.MinValue together with _sentOnce makes the first change-mode solve send.
        /// </summary>
        private int _lastPin = int.MinValue;
        private bool _lastVal = false;
        private bool _sentOnce = false;

        // Trig (Grasshopper param) mode: only send on rising edge
        private bool _lastTrig = false;

        public DigitalWriteComponent()
            : base("Digital Write", "DWrite",
                   "Write HIGH/LOW to any Arduino digital pin (sends: DWRITE,pin,0|1). If Trig is connected: send only on rising edge.",
                   "Penguino", "IO")
        { }

        public override Guid ComponentGuid =>
            new Guid("6E7B5F51-2C8A-4D89-9DB1-3F4C0B9F7A12");

        protected override Bitmap Icon => IconLoader.Load("digital_write.png");

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGenericParameter("Link", "L", "PenguinoHandle from Connect Serial", GH_ParamAccess.item);
            p.AddIntegerParameter("Pin", "P", "Digital pin number (e.g., 7)", GH_ParamAccess.item, 7);
            p.AddBooleanParameter("Value", "V", "False=LOW, True=HIGH", GH_ParamAccess.item, false);

            // Trig is optional; whether it has a source is checked at runtime (dual mode)
            p.AddBooleanParameter(
                "Trig", "T",
                "If connected: send only on rising edge (False->True). If not connected: send on change.",
                GH_ParamAccess.item,
                false
            );
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Sent", "Tx", "Command sent (if any)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            IPenguino link = null;
            int pin = 7;
            bool val = false;
            bool trig = false;

            // When disconnected the output is empty and the change state is left as it was.
            if (!da.GetData(0, ref link) || link == null || !link.IsConnected)
            {
                da.SetData(0, "");
                return;
            }

            da.GetData(1, ref pin);
            da.GetData(2, ref val);

            // Trig counts as connected only when it has a source wire. Its value is read only
            // then.
            bool trigConnected = (Params.Input[3].Sources != null && Params.Input[3].Sources.Count > 0);
            if (trigConnected)
                da.GetData(3, ref trig);

            string cmd = "";

            // ---- MODE SELECTION ----
            bool sendIt = false;

            // Example in Trig mode: Trig false, true, true, false, true sends on the 2nd and 5th
            // solves. Value changes between edges wait for the next edge.
            if (trigConnected)
            {
                // Trig mode: only trigger on rising edge False -> True
                if (trig && !_lastTrig)
                    sendIt = true;

                // update edge state
                _lastTrig = trig;
            }
            else
            {
                // No Trig: send only when changed
                sendIt = !(_sentOnce && pin == _lastPin && val == _lastVal);
            }
            // -----------------------

            if (sendIt)
            {
                // Example: pin 7 and Value true give "DWRITE,7,1".
                int iv = val ? 1 : 0;
                cmd = $"DWRITE,{pin},{iv}";

                try
                {
                    link.SendLine(cmd);
                    _lastPin = pin;
                    _lastVal = val;
                    _sentOnce = true;
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Send failed: " + ex.Message);
                    // Cleared so _lastTx keeps the previous successful command.
                    cmd = "";
                }
            }

            if (!string.IsNullOrEmpty(cmd))
                _lastTx = cmd;

            da.SetData(0, _lastTx);
        }
    }
}
