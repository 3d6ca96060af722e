/*
 * Code enum of feed methods, declared with no named values.
 */
namespace com.Daldezo.CodeMaster
{
    public enum FeedMethod
    {
    }
}
