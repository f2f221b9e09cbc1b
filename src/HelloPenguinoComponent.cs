/*
 * Echoes the Text input prefixed with "Penguino loaded: ", only to show that the plugin loads. It
 * uses no link and keeps no state.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Penguino
{
    public class HelloPenguinoComponent : GH_Component
    {
        public HelloPenguinoComponent()
            : base("Hello Penguino", "Hello", "Test component to confirm the plugin loads in Grasshopper.", "Penguino", "Debug")
        {
        }

        public override Guid ComponentGuid => new Guid("A3C2A2D0-2B64-4F87-9B0C-5E77B9B66B11");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Any text", GH_ParamAccess.item, "Hello from GH");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Out", "O", "Echo output", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string txt = "";
            da.GetData(0, ref txt);
            // With the default input the output is "Penguino loaded: Hello from GH".
            da.SetData(0, "Penguino loaded: " + txt);
        }

        protected override Bitmap Icon => IconLoader.Load("hello.png");
    }
}
