/*
 * Where a receive gap goes; only StandardPack is named.
 */
namespace com.Daldezo.CodeMaster
{
    public enum ReceiveGapTo
    {
        StandardPack = 1
    }
}
