using System;
using Grasshopper.Kernel;

namespace Penguino
{
    /// <summary>
    /// Tells Grasshopper's loader that this assembly is the Penguino plug-in.
    /// </summary>
    public class PenguinoInfo : GH_AssemblyInfo
    {
        public override string Name => "Penguino";

        public override string Description => "Drives an Arduino or ESP32 board from Grasshopper over serial or UDP.";

        public override Guid Id => new Guid("5E0A4C1B-7D2F-4B8E-9A63-2C1F0D8E4B57");
    }
}
