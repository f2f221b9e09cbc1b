// Stand-in for Grasshopper (Grasshopper.Kernel): not the real SDK, only what Penguino uses.
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// A parameter: a component's input or output, or a free-standing one on the canvas such as a
    /// toggle or a panel.
    /// </summary>
    public class GH_Param : GH_DocumentObject
    {
        /// <summary>
        /// The component that holds this parameter as an input or output; null when free-standing.
        /// </summary>
        internal GH_Component Owner;

        public List<GH_Param> Sources { get; } = new List<GH_Param>();

        /// <summary>
        /// The parameter's own value: its default, or one set on it.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The data of the last solution.
        /// </summary>
        public object Data { get; internal set; }

        protected virtual object LocalData => Value;

        public void AddSource(GH_Param source) => Sources.Add(source);

        public override GH_Document OnPingDocument() => Owner != null ? Owner.OnPingDocument() : base.OnPingDocument();

        public override void ExpireSolution(bool recompute)
        {
            if (Owner != null) Owner.ExpireSolution(recompute);
            else base.ExpireSolution(recompute);
        }

        internal override IEnumerable<GH_Param> InputParams()
        {
            yield return this;
        }

        // The first source's data when wired, else the parameter's own value.
        internal override void ComputeData() => Data = Sources.Count > 0 ? Sources[0].Data : LocalData;
    }
}
