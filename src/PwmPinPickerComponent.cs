/*
 * Outputs a PWM pin number and manages a value list wired to its Pin input. When placed on a
 * canvas with Pin unwired, it builds a dropdown of UNO/NANO PWM pins, places it left of itself and
 * connects it. When the Board input changes, SolveInstance schedules a refresh that rebuilds the
 * connected list from BoardPinDefs.PwmPins, falling back to UNO/NANO for unknown names. The
 * context menu runs the same refresh on demand. The Pin input itself is passed straight through.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Penguino
{
    public class PwmPinPickerComponent : GH_Component
    {
        /// <summary>
        /// The board from the latest solve. The refresh reads it here because the refresh runs
        /// outside SolveInstance.
        /// </summary>
        private string _currentBoard = "UNO/NANO";
        /// <summary>
        /// Null until the first solve, which adopts the board without refreshing, so the list's
        /// current selection is kept at first.
        /// </summary>
        private string _lastBoard = null;

        public PwmPinPickerComponent()
            : base("PWM Pin Picker", "PWMpin",
                   "Dropdown of PWM-capable pins based on selected board.",
                   "Penguino", "Picker")
        { }

        public override Guid ComponentGuid =>
            new Guid("C9E14D1C-3B62-4D56-8F9F-1F67AE31C6A8"); // keep unique

        protected override Bitmap Icon => IconLoader.Load("pin_picker_pwm.png");

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Board", "B", "Board name (UNO/NANO, MEGA2560, ESP32).", GH_ParamAccess.item, "UNO/NANO");
            p.AddIntegerParameter("Pin", "P", "Selected PWM pin. Auto dropdown will be created.", GH_ParamAccess.item, 9);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddIntegerParameter("Pin", "P", "Selected PWM pin.", GH_ParamAccess.item);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Refresh Pins", (s, e) => RefreshConnectedValueList(true));
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);

            try
            {
                if (document == null) return;
                // A list is created only when Pin has no source.
                if (Params.Input[1].Sources.Count > 0) return; // already connected

                var vl = BuildPwmValueList("UNO/NANO");

                if (Attributes == null) CreateAttributes();
                vl.CreateAttributes();

                // Places the list 160 units left of and 24 below the component's pivot, or
                // relative to (200,200) when there are no attributes.
                var pivot = Attributes != null ? Attributes.Pivot : new PointF(200, 200);
                vl.Attributes.Pivot = new PointF(pivot.X - 160, pivot.Y + 24);

                document.AddObject(vl, false);
                vl.ExpireSolution(true);

                Params.Input[1].AddSource(vl);
                Params.Input[1].ExpireSolution(true);

                ExpireSolution(true);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "PWM Picker init failed: " + ex.Message);
            }
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string board = "UNO/NANO";
            int pin = 9;

            da.GetData(0, ref board);
            da.GetData(1, ref pin);

            if (string.IsNullOrWhiteSpace(board)) board = "UNO/NANO";
            _currentBoard = board;
            if (_lastBoard == null) _lastBoard = board;

            // Case is ignored, so changing "ESP32" to "esp32" does not trigger a refresh.
            if (!board.Equals(_lastBoard, StringComparison.OrdinalIgnoreCase))
            {
                _lastBoard = board;

                // The list is not edited during this solution. The refresh runs in a solution
                // scheduled 1 ms later.
                var doc = OnPingDocument();
                if (doc != null)
                    doc.ScheduleSolution(1, d => RefreshConnectedValueList(false));
            }

            da.SetData(0, pin);
        }

        private GH_ValueList GetConnectedValueList()
        {
            // Only the first source counts, and only if it is a value list.
            if (Params.Input[1].Sources.Count == 0) return null;
            return Params.Input[1].Sources[0] as GH_ValueList;
        }

        /// <summary>
        /// Recompute starts a new solution; a scheduled solution's callback passes false, as that
        /// solution follows it.
        /// </summary>
        private void RefreshConnectedValueList(bool recompute)
        {
            var vl = GetConnectedValueList();
            if (vl == null) return;

            string board = _currentBoard;

            int[] pins;
            // An unknown board name uses the UNO/NANO pin set, with D labels.
            if (!BoardPinDefs.PwmPins.TryGetValue(board, out pins))
                pins = BoardPinDefs.PwmPins["UNO/NANO"];

            // Clearing discards the user's choice. Pin 9 is reselected, or the first item if the
            // set has no pin 9.
            vl.ListItems.Clear();

            foreach (var pin in pins)
            {
                // The name test ignores case, as the pin lookup does, so "esp32" gets GPIO labels.
                string name = board.Equals("ESP32", StringComparison.OrdinalIgnoreCase) ? $"GPIO{pin}" : $"D{pin}";
                vl.ListItems.Add(new GH_ValueListItem(name, pin.ToString()));
            }

            // Example: for a pin set {3,5,9} the selected index is 2. For {4,5} it stays 0.
            int defaultIndex = 0;
            for (int i = 0; i < pins.Length; i++)
                if (pins[i] == 9) { defaultIndex = i; break; }

            vl.SelectItem(defaultIndex);
            vl.ExpireSolution(recompute);
            ExpireSolution(recompute);
        }

        /// <summary>
        /// Builds the items the same way as RefreshConnectedValueList, but on a new list with no
        /// attributes. The caller creates those and adds the list to the document.
        /// </summary>
        private static GH_ValueList BuildPwmValueList(string board)
        {
            int[] pins;
            if (!BoardPinDefs.PwmPins.TryGetValue(board, out pins))
                pins = BoardPinDefs.PwmPins["UNO/NANO"];

            var vl = new GH_ValueList
            {
                NickName = "PWM Pins",
                ListMode = GH_ValueListMode.DropDown
            };

            vl.ListItems.Clear();

            foreach (var pin in pins)
            {
                string name = board.Equals("ESP32", StringComparison.OrdinalIgnoreCase) ? $"GPIO{pin}" : $"D{pin}";
                vl.ListItems.Add(new GH_ValueListItem(name, pin.ToString()));
            }

            int defaultIndex = 0;
            for (int i = 0; i < pins.Length; i++)
                if (pins[i] == 9) { defaultIndex = i; break; }

            vl.SelectItem(defaultIndex);
            return vl;
        }
    }
}
