/*
 * Ways components are consumed for output: BackFlush, Flow or MES.
 */
namespace com.Daldezo.CodeMaster
{
    public enum BackFlushMethod
    {
        BackFlush = 0,
        Flow = 1,
        MES = 2
    }
}
