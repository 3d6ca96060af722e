/*
 * Schedule kind; Aggregate is 1 and zero has no name.
 */
namespace com.Daldezo.CodeMaster
{
    public enum ScheduleType
    {
        Aggregate = 1
    }
}
