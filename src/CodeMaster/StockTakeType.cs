/*
 * Type held by StockTakeMaster.Type, declared with no named values.
 */
namespace com.Daldezo.CodeMaster
{
    public enum StockTakeType
    {
    }
}
