/*
 * Option code held by Hu.HuOption, declared with no named values.
 */
namespace com.Daldezo.CodeMaster
{
    public enum HuOption
    {
    }
}
