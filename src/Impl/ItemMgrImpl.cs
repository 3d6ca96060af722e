using com.Daldezo.Entity.MD;

namespace com.Daldezo.Service.Impl
{
    public class ItemMgrImpl : BaseMgr, IItemMgr
    {
        public IGenericMgr genericMgr { get; set; }

        public Item GetCacheItem(string itemCode)
        {
            return genericMgr.FindById<Item>(itemCode);
        }
    }
}
