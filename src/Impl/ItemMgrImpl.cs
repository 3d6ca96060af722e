using com.Daldezo.Entity.MD;

namespace com.Daldezo.Service.Impl
{
    public class ItemMgrImpl : BaseMgr, IItemMgr
    {
        public IGenericMgr genericMgr { get; set; }

        /// <summary>
        /// The item, from the session's cache once it has been read.
        /// </summary>
        public Item GetCacheItem(string itemCode)
        {
            return genericMgr.FindById<Item>(itemCode);
        }
    }
}
