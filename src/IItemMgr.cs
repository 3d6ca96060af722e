using com.Daldezo.Entity.MD;

namespace com.Daldezo.Service
{
    public interface IItemMgr
    {
        decimal ConvertItemUomQty(string item, string sourceUom, decimal sourceQty, string targetUom);
        Item GetCacheItem(string itemCode);
    }
}
