/*
 * IP kind: Normal, which is the zero default, or Sequence.
 */
namespace com.Daldezo.CodeMaster
{
    public enum IpType
    {
        Normal = 0,
        Sequence = 1
    }
}
