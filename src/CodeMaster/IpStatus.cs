/*
 * IP lifecycle: Submit, which is 0 and the default, or Closed.
 */
namespace com.Daldezo.CodeMaster
{
    public enum IpStatus
    {
        Submit = 0,
        Closed = 1
    }
}
