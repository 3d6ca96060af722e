/*
 * Resource group codes 0 to 12. None is zero, so an unset value reads as None.
 */
namespace com.Daldezo.CodeMaster
{
    public enum ResourceGroup
    {
        None = 0,
        MA = 1,
        PP = 2,
        EX = 3,
        ML = 4,
        FI = 5,
        Route = 6,
        SEQ = 7,
        M = 8,
        MI = 9,
        Order = 10,
        MES = 11,
        LC = 12
    }
}
