/*
 * Sends LED,pin,value to set brightness. Value is clamped to 0..255, and the send is skipped when
 * pin and value match the last successful send, unless Always Send is true. Unlike the write
 * components, the output shows only what was sent in this solve, and is empty when nothing was
 * sent.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Penguino
{
    public class LedPwmComponent : GH_Component
    {
        // Change detection
        private int _lastPin = -999;
        /// <summary>
        /// The -999 sentinels together with _hasSentOnce make the first connected solve send.
        /// </summary>
        private int _lastValue = -999;
        private bool _hasSentOnce = false;

        public LedPwmComponent()
            : base("LED PWM", "LEDpwm",
                   "Set LED brightness on the Arduino (sends: LED,pin,0..255). Use a PWM-capable pin on Arduino UNO/NANO (3,5,6,9,10,11).",
                   "Penguino", "LED")
        { }

        public override Guid ComponentGuid =>
            new Guid("7A6B0C4D-8B28-4D34-8C6F-0C9A6F6E7C21");

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGenericParameter("Link", "L", "PenguinoHandle from Connect Serial", GH_ParamAccess.item);
            p.AddIntegerParameter("Pin", "P", "Arduino pin (PWM pin recommended)", GH_ParamAccess.item, 9);
            p.AddIntegerParameter("Value", "V", "Brightness 0..255 (0=off, 255=full).", GH_ParamAccess.item, 0);
            p.AddBooleanParameter("Always Send", "A", "If true, sends every solve even if unchanged.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Sent", "Tx", "Last command sent", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            IPenguino link = null;
            int pin = 9;
            int value = 0;
            bool always = false;

            if (!da.GetData(0, ref link) || link == null || !link.IsConnected)
            {
                da.SetData(0, "");
                return;
            }

            da.GetData(1, ref pin);
            da.GetData(2, ref value);
            da.GetData(3, ref always);

            // Example: 300 becomes 255 and -5 becomes 0. The clamped value is what gets compared
            // and sent.
            if (value < 0) value = 0;
            if (value > 255) value = 255;

            // Example: Always false, with pin 9 and value 128 already sent, gives no send and an
            // empty output.
            bool shouldSend = (always || !_hasSentOnce || pin != _lastPin || value != _lastValue);
            string cmd = "";

            if (shouldSend)
            {
                cmd = $"LED,{pin},{value}";
                try
                {
                    link.SendLine(cmd);
                    _lastPin = pin;
                    _lastValue = value;
                    _hasSentOnce = true;
                }
                catch (Exception ex)
                {
                    // State is left unchanged on failure, so the next solve tries the same command
                    // again.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Send failed: " + ex.Message);
                    cmd = "";
                }
            }

            da.SetData(0, cmd);
        }

        protected override Bitmap Icon => IconLoader.Load("led.png");
    }
}
