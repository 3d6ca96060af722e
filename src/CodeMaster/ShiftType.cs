/*
 * Shift codes 1 to 3; Three is an alias of _3.
 */
namespace com.Daldezo.CodeMaster
{
    public enum ShiftType
    {
        _1 = 1,
        _2 = 2,
        _3 = 3,
        Three = _3
    }
}
