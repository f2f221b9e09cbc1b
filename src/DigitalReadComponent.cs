/*
 * Reads one digital pin through a shared link in one of two modes, chosen each solve by whether
 * the Trig input has a wire. In poll mode a rising edge on Trig sends DREAD, and the reply is
 * picked up from the link's per-pin line cache, possibly several solves later. In stream mode a
 * one-time SUBD is sent, and a LineReceived handler for the current pin schedules recomputes that
 * read the cache. A MODE command goes out whenever the pin or pin mode changes, which also resets
 * the pending poll and the subscription. Value, Rx and Tx live in fields so the outputs hold
 * steady between readings.
 */
using System;
using System.Drawing;
using System.Globalization;
using Grasshopper.Kernel;
using Rhino;

namespace Penguino
{
    public class DigitalReadComponent : GH_Component
    {
        // --- Common state ---
        private int _lastPin = int.MinValue;
        /// <summary>
        /// _lastPin starts at int.MinValue and _lastMode is empty, so the first connected solve
        /// always sends MODE.
        /// </summary>
        private string _lastMode = "";

        // --- Polling (Trig mode) ---
        private bool _lastTrig = false;
        /// <summary>
        /// True from a DREAD send until a reply for _pendingPin is parsed. It is cleared by a
        /// disconnect, a pin or mode change, or a failed send.
        /// </summary>
        private bool _waitingForReply = false;
        private int _pendingPin = -1;
        /// <summary>
        /// The cached line object seen just before DREAD was sent. It is compared by reference so
        /// an older reading with identical text is not taken as the reply.
        /// </summary>
        private string _staleLine = null;
        /// <summary>
        /// Last known state. It is output unchanged while disconnected or while a poll reply is
        /// still pending.
        /// </summary>
        private bool _value = false;
        private string _rx = "";
        private string _tx = "";

        // --- Streaming mode ---
        private IPenguino _boundLink = null;
        /// <summary>
        /// The exact delegate attached to _boundLink.LineReceived, kept so Unbind can detach it.
        /// </summary>
        private Action<string> _rxHandler = null;

        // capture current pin for safe event filtering
        private volatile int _currentPin = 2;

        // coalesce UI refresh
        private volatile bool _pendingExpire = false;

        // initial SUBD
        private bool _subscribed = false;

        public DigitalReadComponent()
            : base("Digital Read", "DRead",
                   "Digital input read with dual mode: If Trig is connected = polling (edge-only). If Trig is not connected = streaming (SUBD) auto-updates.",
                   "Penguino", "IO")
        { }

        public override Guid ComponentGuid => new Guid("2B3A0E1F-7F36-4B4C-9D7B-AB2E2A6B7C11");

        protected override Bitmap Icon => IconLoader.Load("digital_read.png");

        public override void RemovedFromDocument(GH_Document document)
        {
            Unbind();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGenericParameter("Link", "L", "PenguinoHandle from Connect Serial", GH_ParamAccess.item);
            p.AddIntegerParameter("Pin", "P", "Digital pin (e.g., 2)", GH_ParamAccess.item, 2);
            p.AddTextParameter("Mode", "M", "IN or INPULLUP", GH_ParamAccess.item, "INPULLUP");

            // Trig is optional (dual mode)
            p.AddBooleanParameter("Trig", "T",
                "If connected: send DREAD on rising edge. If not connected: stream via SUBD.",
                GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddBooleanParameter("Value", "V", "Digital state", GH_ParamAccess.item);
            p.AddTextParameter("Rx", "Rx", "Last digital line for this pin (D,pin,val)", GH_ParamAccess.item);
            p.AddTextParameter("Tx", "Tx", "Last command(s) sent", GH_ParamAccess.item);

            // mode used info
            p.AddTextParameter("ModeUsed", "U", "POLL or STREAM", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            IPenguino link = null;
            int pin = 2;
            string mode = "INPULLUP";
            bool trig = false;

            // On disconnect the poll wait and the subscription are reset, so a later connection
            // starts afresh. The outputs keep the last value.
            if (!da.GetData(0, ref link) || link == null || !link.IsConnected)
            {
                _waitingForReply = false;
                _pendingPin = -1;
                _subscribed = false;

                Unbind();

                da.SetData(0, _value);
                da.SetData(1, _rx);
                da.SetData(2, _tx);
                da.SetData(3, "DISCONNECTED");
                return;
            }

            da.GetData(1, ref pin);
            da.GetData(2, ref mode);
            // Normalised so " in " and "IN" compare equal against _lastMode. Anything else falls
            // back, for example "pullup" becomes "PULLUP" and then INPULLUP.
            mode = (mode ?? "INPULLUP").Trim().ToUpperInvariant();
            if (mode != "IN" && mode != "INPULLUP") mode = "INPULLUP";

            // The mode depends on whether Trig has a source wire, not on its value.
            bool trigConnected = (Params.Input[3].Sources.Count > 0);
            if (trigConnected) da.GetData(3, ref trig);

            // Set before any send so the stream handler filters on this solve's pin.
            _currentPin = pin;
            // Tx shows only the commands sent during this solve.
            _tx = "";

            // ---- MODE command ----
            if (pin != _lastPin || mode != _lastMode)
            {
                // _lastPin and _lastMode are updated below even if this send fails, so MODE is not
                // re-sent until the pin or mode changes again.
                try
                {
                    var modeCmd = $"MODE,{pin},{mode}";
                    link.SendLine(modeCmd);
                    _tx = modeCmd;
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "MODE send failed: " + ex.Message);
                }

                _lastPin = pin;
                _lastMode = mode;

                // A reply still pending for the old pin is abandoned.
                _waitingForReply = false;
                _pendingPin = -1;

                _subscribed = false; // re-subscribe on new pin
            }

            // =================================================================
            // MODE A: POLLING (Trig connected)
            // =================================================================
            if (trigConnected)
            {
                // Poll mode detaches any stream handler and clears _subscribed, so returning to
                // stream mode sends SUBD again.
                Unbind();
                _subscribed = false;

                // Edge detection means only a false-to-true change sends. Example: Trig true,
                // true, false, true across four solves sends DREAD twice.
                if (trig && !_lastTrig)
                {
                    try
                    {
                        var cmd = $"DREAD,{pin}";
                        // Taken before sending, so a reply that arrives at once is not taken for the
                        // older line.
                        link.TryGetDigitalLine(pin, out _staleLine);
                        link.SendLine(cmd);
                        // Joined to a MODE command from the same solve, for example "MODE,2,IN |
                        // DREAD,2".
                        _tx = string.IsNullOrEmpty(_tx) ? cmd : (_tx + " | " + cmd);

                        _waitingForReply = true;
                        _pendingPin = pin;
                    }
                    catch (Exception ex)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "DREAD send failed: " + ex.Message);
                        _waitingForReply = false;
                        _pendingPin = -1;
                    }
                }
                // Updated on every poll solve, not only on edges.
                _lastTrig = trig;

                // The reply is taken from the link's cache; if it has not arrived yet, the wait
                // continues into later solves. The line cached when DREAD was sent is an earlier
                // reading, even with the same text, so only another line counts as the reply.
                if (_waitingForReply && _pendingPin == pin)
                {
                    // The reply must be a new line object that parses as D,pin,val for this pin.
                    // Otherwise the wait stays open for later solves.
                    if (link.TryGetDigitalLine(pin, out var line) && !ReferenceEquals(line, _staleLine) &&
                        TryParseDigital(line, pin, out var b))
                    {
                        _value = b;
                        _rx = line ?? "";
                        _waitingForReply = false;
                        _pendingPin = -1;
                    }
                }

                da.SetData(0, _value);
                da.SetData(1, _rx);
                da.SetData(2, _tx);
                da.SetData(3, "POLL");
                return;
            }

            // =================================================================
            // MODE B: STREAMING (Trig NOT connected) -> auto update
            // =================================================================

            // Ensure event hookup
            if (!ReferenceEquals(_boundLink, link))
                Bind(link);

            // Send SUBD once
            if (!_subscribed)
            {
                try
                {
                    // Sent once per subscription. A failed send leaves _subscribed false, so the
                    // next solve retries.
                    var cmd = $"SUBD,{pin}";
                    link.SendLine(cmd);
                    _tx = string.IsNullOrEmpty(_tx) ? cmd : (_tx + " | " + cmd);
                    _subscribed = true;
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "SUBD send failed: " + ex.Message);
                    _subscribed = false;
                }
            }

            // Pull latest from cache
            link.TryGetDigital(pin, out var readVal);
            // In stream mode, Value and Rx are overwritten from the cache on every solve.
            link.TryGetDigitalLine(pin, out var readLine);

            _value = readVal;
            _rx = readLine ?? "";

            da.SetData(0, _value);
            da.SetData(1, _rx);
            da.SetData(2, _tx);
            da.SetData(3, "STREAM");
        }

        /// <summary>
        /// Replaces any previous handler, so at most one link is hooked. The handler accepts only
        /// "D,&lt;pin&gt;,&lt;x&gt;" lines for _currentPin and coalesces bursts. While a recompute
        /// is queued, further lines are dropped. The flag is cleared on the UI thread just before
        /// ExpireSolution, so a line arriving during that solve queues exactly one more.
        /// </summary>
        private void Bind(IPenguino link)
        {
            Unbind();
            _boundLink = link;
            if (_boundLink == null) return;

            _rxHandler = (line) =>
            {
                if (string.IsNullOrEmpty(line)) return;
                if (!line.StartsWith("D,", StringComparison.OrdinalIgnoreCase)) return;

                var parts = line.Split(',');
                if (parts.Length != 3) return;
                // Only the pin is parsed here. The value itself is read from the cache in
                // SolveInstance.
                if (!int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var pin)) return;
                // _currentPin is volatile because this handler may run on a different thread from
                // SolveInstance, which writes it.
                if (pin != _currentPin) return;

                if (_pendingExpire) return;
                _pendingExpire = true;

                RhinoApp.InvokeOnUiThread(new Action(() =>
                {
                    try
                    {
                        _pendingExpire = false;
                        ExpireSolution(true);
                    }
                    catch {}
                }));
            };

            _boundLink.LineReceived += _rxHandler;
        }

        /// <summary>
        /// Does nothing to the link when none is bound. _pendingExpire is reset so a new Bind is
        /// not blocked by a flag left set.
        /// </summary>
        private void Unbind()
        {
            try
            {
                if (_boundLink != null && _rxHandler != null)
                    _boundLink.LineReceived -= _rxHandler;
            }
            catch { }

            _boundLink = null;
            _rxHandler = null;
            _pendingExpire = false;
        }

        // Parse: D,pin,val
        private static bool TryParseDigital(string line, int expectedPin, out bool value)
        {
            // Example with expectedPin 2: " d , 2 , 1 " returns true with value true. "D,3,1" and
            // "D,2,x" return false. Any nonzero integer reads as HIGH.
            value = false;
            if (string.IsNullOrWhiteSpace(line)) return false;

            var parts = line.Split(',');
            if (parts.Length != 3) return false;

            if (!parts[0].Trim().Equals("D", StringComparison.OrdinalIgnoreCase)) return false;
            if (!int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int p)) return false;
            if (p != expectedPin) return false;

            if (!int.TryParse(parts[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)) return false;
            value = (v != 0);
            return true;
        }
    }
}
