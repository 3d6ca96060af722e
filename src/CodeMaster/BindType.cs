/*
 * Code enum of bind types, declared with no named values.
 */
namespace com.Daldezo.CodeMaster
{
    public enum BindType
    {
    }
}
