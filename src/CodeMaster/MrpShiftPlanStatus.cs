/*
 * Status of an MRP shift plan; INP is 1 and zero is unnamed.
 */
namespace com.Daldezo.CodeMaster
{
    public enum MrpShiftPlanStatus
    {
        INP = 1
    }
}
