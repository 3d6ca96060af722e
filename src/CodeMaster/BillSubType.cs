/*
 * Sub-type code held by BillMaster.SubType; it declares no named values.
 */
namespace com.Daldezo.CodeMaster
{
    public enum BillSubType
    {
    }
}
