// Stand-in for Grasshopper (Grasshopper.Kernel): not the real SDK, only what Penguino uses.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// The canvas's objects and their solutions, on one thread.
    /// </summary>
    public class GH_Document
    {
        public delegate void GH_ScheduleDelegate(GH_Document doc);

        private readonly List<GH_DocumentObject> _objects = new List<GH_DocumentObject>();
        private readonly List<GH_ScheduleDelegate> _scheduled = new List<GH_ScheduleDelegate>();
        private bool _solving = false;

        public ReadOnlyCollection<GH_DocumentObject> Objects => _objects.AsReadOnly();

        public bool AddObject(GH_DocumentObject obj, bool update)
        {
            _objects.Add(obj);
            obj.Document = this;
            obj.AddedToDocument(this);
            if (update) NewSolution(false);
            return true;
        }

        public bool RemoveObject(GH_DocumentObject obj, bool update)
        {
            if (!_objects.Remove(obj)) return false;

            // Wires from the removed object are cut, and what read them solves again.
            foreach (var o in _objects.ToArray())
                foreach (var p in o.InputParams())
                    if (p.Sources.RemoveAll(s => (s.Owner ?? (GH_DocumentObject)s) == obj) > 0)
                        o.ExpireSolution(false);

            obj.RemovedFromDocument(this);
            obj.Document = null;
            if (update) NewSolution(false);
            return true;
        }

        /// <summary>
        /// The callback runs after the current solution, or at once when none is running, and is
        /// followed by another solution.
        /// </summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            _scheduled.Add(callback);
            NewSolution(false);
        }

        /// <summary>
        /// Solves each expired object once, sources first; does nothing while a solution runs.
        /// </summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (_solving) return;
            _solving = true;
            try
            {
                if (expireAllObjects)
                    foreach (var o in _objects) o.Expired = true;

                while (true)
                {
                    foreach (var o in _objects.ToArray()) Solve(o);
                    if (_scheduled.Count == 0) break;

                    var callbacks = _scheduled.ToArray();
                    _scheduled.Clear();
                    foreach (var callback in callbacks) callback(this);
                }
            }
            finally
            {
                _solving = false;
            }
        }

        private void Solve(GH_DocumentObject obj)
        {
            if (!obj.Expired) return;
            obj.Expired = false;
            foreach (var source in obj.Upstream().ToArray()) Solve(source);
            obj.ClearRuntimeMessages();
            obj.ComputeData();
        }
    }
}
