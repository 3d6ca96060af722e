/*
 * Sequence states from Create (0) to Cancel (3), with Close at 2.
 */
namespace com.Daldezo.CodeMaster
{
    public enum SequenceStatus
    {
        Create = 0,
        Submit = 1,
        Close = 2,
        Cancel = 3
    }
}
