/*
 * Status held by MiscOrderMaster.Status, declared with no named values.
 */
namespace com.Daldezo.CodeMaster
{
    public enum MiscOrderStatus
    {
    }
}
