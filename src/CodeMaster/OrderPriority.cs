/*
 * Order priority: Normal, the zero default, or Emergency.
 */
namespace com.Daldezo.CodeMaster
{
    public enum OrderPriority
    {
        Normal = 0,
        Emergency = 1
    }
}
