using System.Linq;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.MD;

namespace com.Daldezo.Service.Impl
{
    public class ItemMgrImpl : BaseMgr, IItemMgr
    {
        public IGenericMgr genericMgr { get; set; }

        /// <summary>
        /// The quantity in targetUom, by the item's own conversion or else the general one, read
        /// in either direction.
        /// </summary>
        public decimal ConvertItemUomQty(string item, string sourceUom, decimal sourceQty, string targetUom)
        {
            if (sourceUom == targetUom)
            {
                return sourceQty;
            }
            UomConversion uomConversion = genericMgr.FindAll<UomConversion>("from UomConversion where (Item = ? or Item is null) and ((BaseUom = ? and AlterUom = ?) or (BaseUom = ? and AlterUom = ?))",
                new object[] { item, sourceUom, targetUom, targetUom, sourceUom }).OrderBy(c => c.Item == null).FirstOrDefault();
            if (uomConversion == null)
            {
                throw new BusinessException("No conversion of item {0} from {1} to {2}.", item, sourceUom, targetUom);
            }
            return uomConversion.BaseUom == sourceUom ? sourceQty * uomConversion.AlterQty / uomConversion.BaseQty : sourceQty * uomConversion.BaseQty / uomConversion.AlterQty;
        }

        /// <summary>
        /// The item, from the session's cache once it has been read.
        /// </summary>
        public Item GetCacheItem(string itemCode)
        {
            return genericMgr.FindById<Item>(itemCode);
        }
    }
}
