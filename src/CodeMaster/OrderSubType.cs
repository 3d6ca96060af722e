/*
 * A Normal order, the zero default, or a Return order.
 */
namespace com.Daldezo.CodeMaster
{
    public enum OrderSubType
    {
        Normal = 0,
        Return = 1
    }
}
