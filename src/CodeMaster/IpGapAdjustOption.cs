/*
 * How a gap on an IP is adjusted; only AdjustBack is named.
 */
namespace com.Daldezo.CodeMaster
{
    public enum IpGapAdjustOption
    {
        AdjustBack = 1
    }
}
