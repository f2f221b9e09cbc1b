// Stand-in for Grasshopper (Grasshopper.Kernel): not the real SDK, only what Penguino uses.
using System;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Describes a plug-in; the loader looks for one subclass in each .gha.
    /// </summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
    }
}
