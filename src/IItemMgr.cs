using com.Daldezo.Entity.MD;

namespace com.Daldezo.Service
{
    public interface IItemMgr
    {
        /// <summary>
        /// The item of that code, from the session's cache once loaded.
        /// </summary>
        Item GetCacheItem(string itemCode);
    }
}
