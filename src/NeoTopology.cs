/*
 * Three topology values, Single, Ring and Strip, fixed at 0, 1 and 2.
 */
namespace Penguino
{
    public enum NeoTopology
    {
        Single = 0,
        Ring = 1,
        Strip = 2,
    }
}
