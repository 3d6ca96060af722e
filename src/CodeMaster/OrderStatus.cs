/*
 * Order lifecycle from Create (0) through Close (4), with Cancel as 5.
 */
namespace com.Daldezo.CodeMaster
{
    public enum OrderStatus
    {
        Create = 0,
        Submit = 1,
        InProcess = 2,
        Complete = 3,
        Close = 4,
        Cancel = 5
    }
}
