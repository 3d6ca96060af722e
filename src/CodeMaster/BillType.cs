/*
 * Type code held by both BillMaster.Type and BillDetail.Type; no named values.
 */
namespace com.Daldezo.CodeMaster
{
    public enum BillType
    {
    }
}
