// Stand-in for Grasshopper (Grasshopper.Kernel): not the real SDK, only what Penguino uses.
namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess
    {
        item,
        list,
        tree,
    }

    public enum GH_RuntimeMessageLevel
    {
        Blank,
        Remark,
        Warning,
        Error,
    }
}
