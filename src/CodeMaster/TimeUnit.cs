/*
 * Time units; Hour is 4, after Month, so the values are not ordered by length.
 */
namespace com.Daldezo.CodeMaster
{
    public enum TimeUnit
    {
        Day = 1,
        Week = 2,
        Month = 3,
        Hour = 4
    }
}
