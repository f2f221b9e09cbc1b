using System;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Penguino
{
    /// <summary>
    /// Loads icons embedded in the assembly as resources.
    /// </summary>
    internal static class IconLoader
    {
        internal static Bitmap Load(string fileName)
        {
            var asm = Assembly.GetExecutingAssembly();
            var resName = asm.GetManifestResourceNames()
                             .FirstOrDefault(n => n.EndsWith(".Icons." + fileName, StringComparison.OrdinalIgnoreCase));
            // A missing icon returns null instead of throwing.
            if (resName == null) return null;

            // The stream stays open, because a Bitmap reads from its stream for its whole life.
            Stream s = asm.GetManifestResourceStream(resName);
            return s != null ? new Bitmap(s) : null;
        }
    }
}
