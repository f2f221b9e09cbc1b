// Stand-in for Grasshopper (Grasshopper.Kernel): not the real SDK, only what Penguino uses.
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Adds inputs to a component; each returns the new input's index.
    /// </summary>
    public class GH_InputParamManager
    {
        private readonly GH_Component _owner;

        internal GH_InputParamManager(GH_Component owner) { _owner = owner; }

        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) =>
            Add(_owner, _owner.Params.Input, name, nickname, @default);

        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) =>
            Add(_owner, _owner.Params.Input, name, nickname, @default);

        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) =>
            Add(_owner, _owner.Params.Input, name, nickname, @default);

        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) =>
            Add(_owner, _owner.Params.Input, name, nickname, @default);

        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add(_owner, _owner.Params.Input, name, nickname, null);

        internal static int Add(GH_Component owner, List<GH_Param> list, string name, string nickname, object value)
        {
            list.Add(new GH_Param { Name = name, NickName = nickname, Value = value, Owner = owner });
            return list.Count - 1;
        }
    }

    /// <summary>
    /// Adds outputs to a component; each returns the new output's index.
    /// </summary>
    public class GH_OutputParamManager
    {
        private readonly GH_Component _owner;

        internal GH_OutputParamManager(GH_Component owner) { _owner = owner; }

        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname);
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname);
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname);
        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname);

        private int Add(string name, string nickname) =>
            GH_InputParamManager.Add(_owner, _owner.Params.Output, name, nickname, null);
    }
}
