// Stand-in for Grasshopper (Grasshopper.Kernel): not the real SDK, only what Penguino uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// A component's inputs and outputs, in registration order.
    /// </summary>
    public class GH_ComponentParamServer
    {
        public List<GH_Param> Input { get; } = new List<GH_Param>();
        public List<GH_Param> Output { get; } = new List<GH_Param>();
    }

    /// <summary>
    /// Base of every component: registers its parameters on construction and runs SolveInstance
    /// once per solution in which it is expired.
    /// </summary>
    public abstract class GH_Component : GH_DocumentObject, IGH_DataAccess
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();

        public abstract Guid ComponentGuid { get; }

        protected virtual Bitmap Icon => null;

        public Bitmap Icon_24x24 => Icon;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        internal override IEnumerable<GH_Param> InputParams() => Params.Input;

        internal override void ComputeData()
        {
            foreach (var p in Params.Input) p.ComputeData();
            foreach (var p in Params.Output) p.Data = null;
            SolveInstance(this);
        }

        /// <summary>
        /// Text and numbers are converted to the asked type with the invariant culture; no data or
        /// no conversion gives false.
        /// </summary>
        bool IGH_DataAccess.GetData<T>(int index, ref T destination)
        {
            var data = Params.Input[index].Data;
            if (data == null) return false;
            if (data is T same)
            {
                destination = same;
                return true;
            }
            try
            {
                destination = (T)Convert.ChangeType(data, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return false;
            }
        }

        bool IGH_DataAccess.SetData(int index, object data)
        {
            Params.Output[index].Data = data;
            return true;
        }
    }
}
