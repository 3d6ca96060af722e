/*
 * Why stock is held; Inspection is an alias of Inspect, and both equal 1.
 */
namespace com.Daldezo.CodeMaster
{
    public enum OccupyType
    {
        None = 0,
        Inspect = 1,
        Inspection = Inspect,
        PickList = 2,
        Sequence = 3,
        Mis = 4,
        Borrow = 5
    }
}
