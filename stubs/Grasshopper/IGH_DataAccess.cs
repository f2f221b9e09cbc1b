// Stand-in for Grasshopper (Grasshopper.Kernel): not the real SDK, only what Penguino uses.
namespace Grasshopper.Kernel
{
    /// <summary>
    /// What SolveInstance reads its inputs from and writes its outputs to.
    /// </summary>
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool SetData(int index, object data);
    }
}
