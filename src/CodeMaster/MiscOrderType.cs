/*
 * Type held by MiscOrderMaster.Type, declared with no named values.
 */
namespace com.Daldezo.CodeMaster
{
    public enum MiscOrderType
    {
    }
}
