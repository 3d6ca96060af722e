/*
 * Verdict of an InspectResult: Qualified, the zero default, or Rejected.
 */
namespace com.Daldezo.CodeMaster
{
    public enum JudgeResult
    {
        Qualified = 0,
        Rejected = 1
    }
}
