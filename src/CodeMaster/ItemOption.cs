/*
 * Option flag held by Item.ItemOption; IOC is 1 and zero is unnamed.
 */
namespace com.Daldezo.CodeMaster
{
    public enum ItemOption
    {
        IOC = 1
    }
}
