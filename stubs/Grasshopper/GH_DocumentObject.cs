// Stand-in for Grasshopper (Grasshopper.Kernel): not the real SDK, only what Penguino uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Canvas placement of an object.
    /// </summary>
    public class GH_Attributes
    {
        public PointF Pivot { get; set; }
    }

    /// <summary>
    /// Anything placed on the canvas: names, attributes, runtime messages and expiry.
    /// </summary>
    public abstract class GH_DocumentObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> _messages =
            new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        internal GH_Document Document;
        // A new object has no data yet, so the next solution solves it.
        internal bool Expired = true;

        public string Name { get; set; }
        public string NickName { get; set; }
        public GH_Attributes Attributes { get; set; }

        public virtual void CreateAttributes() => Attributes = new GH_Attributes();

        public virtual GH_Document OnPingDocument() => Document;

        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click)
        {
            var item = new ToolStripMenuItem(text, null, click);
            menu.Items.Add(item);
            return item;
        }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) =>
            _messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            _messages.Where(m => m.Key == level).Select(m => m.Value).ToList();

        internal void ClearRuntimeMessages() => _messages.Clear();

        /// <summary>
        /// Expires this object and everything downstream; with recompute a new solution runs,
        /// unless one is running already.
        /// </summary>
        public virtual void ExpireSolution(bool recompute)
        {
            var doc = OnPingDocument();
            Expire(doc);
            if (recompute && doc != null) doc.NewSolution(false);
        }

        private void Expire(GH_Document doc)
        {
            Expired = true;
            if (doc == null) return;
            foreach (var o in doc.Objects)
                if (!o.Expired && o.Upstream().Contains(this)) o.Expire(doc);
        }

        /// <summary>
        /// The parameters whose sources this object reads: its inputs, or a free parameter itself.
        /// </summary>
        internal abstract IEnumerable<GH_Param> InputParams();

        internal IEnumerable<GH_DocumentObject> Upstream() =>
            InputParams().SelectMany(p => p.Sources).Select(s => s.Owner ?? (GH_DocumentObject)s);

        internal abstract void ComputeData();
    }
}
