/*
 * Flow strategy codes KB, KBS, KIT and SEQ, numbered 1 to 4; zero is unnamed.
 */
namespace com.Daldezo.CodeMaster
{
    public enum FlowStrategy
    {
        KB = 1,
        KBS = 2,
        KIT = 3,
        SEQ = 4
    }
}
