/*
 * Declares a service interface with no members for implementers to supply.
 */
namespace com.Daldezo.Service
{
    public interface ICustomizationMgr
    {
    }
}
