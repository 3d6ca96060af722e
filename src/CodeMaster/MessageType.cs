/*
 * Severity of a Message; BusinessException.AddMessage with a format always uses Error.
 */
namespace com.Daldezo.CodeMaster
{
    public enum MessageType
    {
        Info = 0,
        Warning = 1,
        Error = 2,
        Success = 3
    }
}
