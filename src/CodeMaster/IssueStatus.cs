/*
 * Issue states Create, Submit and InProcess; Create is the zero default.
 */
namespace com.Daldezo.CodeMaster
{
    public enum IssueStatus
    {
        Create = 0,
        Submit = 1,
        InProcess = 2
    }
}
