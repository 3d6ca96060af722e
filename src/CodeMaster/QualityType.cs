/*
 * Stock quality: Qualified, the zero default, under Inspect, or Reject.
 */
namespace com.Daldezo.CodeMaster
{
    public enum QualityType
    {
        Qualified = 0,
        Inspect = 1,
        Reject = 2
    }
}
