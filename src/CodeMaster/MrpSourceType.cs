/*
 * MRP source codes I, M and P, numbered 1 to 3.
 */
namespace com.Daldezo.CodeMaster
{
    public enum MrpSourceType
    {
        I = 1,
        M = 2,
        P = 3
    }
}
