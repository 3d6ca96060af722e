using com.Daldezo.Entity.MD;

namespace com.Daldezo.Service
{
    public interface IItemMgr
    {
        decimal ConvertItemUomQty(string item, string sourceUom, decimal sourceQty, string targetUom);

        /// <summary>
        /// The item of that code, from the session's cache once loaded.
        /// </summary>
        Item GetCacheItem(string itemCode);
    }
}
