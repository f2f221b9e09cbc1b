/*
 * Grasshopper component that sends SATT,pin once each time its Trig input goes from false to true
 * across solves. When Link is missing or disconnected, it outputs an empty string and returns
 * without updating the stored Trig state. The Tx output is the command sent in this solve, or
 * empty when nothing was sent or the send threw.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Penguino
{
    public class ServoAttachComponent : GH_Component
    {
        public ServoAttachComponent()
          : base("Servo Attach", "SAtt",
                 "Attach a servo on a pin (start PWM holding). Sends: SATT,pin",
                 "Penguino", "Servo")
        { }

        public override Guid ComponentGuid => new Guid("A1F2C3D4-1111-4B22-9C33-ABCDEF012301");

        protected override Bitmap Icon => IconLoader.Load("servo_attach.png");


        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGenericParameter("Link", "L", "PenguinoHandle from Connect Serial", GH_ParamAccess.item);
            p.AddIntegerParameter("Pin", "P", "Servo signal pin (e.g., 9).", GH_ParamAccess.item, 9);
            p.AddBooleanParameter("Trig", "T", "Send on rising edge (False->True).", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Tx", "Tx", "Last command sent", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            IPenguino link = null;
            int pin = 9;
            bool trig = false;

            if (!da.GetData(0, ref link) || link == null || !link.IsConnected)
            {
                da.SetData(0, "");
                return;
            }

            da.GetData(1, ref pin);
            da.GetData(2, ref trig);

            string tx = "";

            // Example: pin 9 with Trig turning true gives SATT,9. The pin is sent as given,
            // without clamping.
            if (trig && !_lastTrig)
            {
                tx = $"SATT,{pin}";
                try { link.SendLine(tx); }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Send failed: " + ex.Message);
                    tx = "";
                }
            }

            _lastTrig = trig;
            da.SetData(0, tx);
        }

        /// <summary>
        /// Trig from the previous connected solve. It is updated even after a failed send, so a
        /// failure needs a new false-to-true edge.
        /// </summary>
        private bool _lastTrig = false;
    }
}
