using com.Daldezo.Entity.MD;

namespace com.Daldezo.Service
{
    public interface IItemMgr
    {
        Item GetCacheItem(string itemCode);
    }
}
