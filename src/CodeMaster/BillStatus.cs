/*
 * Status code held by BillMaster.Status; it declares no named values.
 */
namespace com.Daldezo.CodeMaster
{
    public enum BillStatus
    {
    }
}
