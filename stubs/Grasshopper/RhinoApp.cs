// Stand-in for RhinoCommon (Rhino): not the real SDK, only what Penguino uses.
using System;

namespace Rhino
{
    public static class RhinoApp
    {
        /// <summary>
        /// The stand-in has one thread, so the delegate runs at once.
        /// </summary>
        public static void InvokeOnUiThread(Delegate method, params object[] args) => method.DynamicInvoke(args);
    }
}
