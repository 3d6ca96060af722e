/*
 * Builds inventory balances for one snapshot time by reading location detail view rows, grouping
 * them per item and location, and summing their ATP quantities; the list is returned and not saved
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.VIEW;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        #region 成品库存

        public virtual IList<InventoryBalance> SnapLocationDetail(DateTime snapTime)
        {
            // Skips view rows whose Id already has a LocationDetail row with this same SnapTime.
            string hql = @" from LocationDetailView as ld where ld.Id not in 
                             (select ld2.Id from LocationDetail as ld2 where ld2.SnapTime =?)";
            IList<LocationDetailView> locDetList = this.genericMgr.FindAll<LocationDetailView>(hql, new object[] { snapTime });

            // Two rows for one item and location with ATPQty 3 and 5 give one balance of 8.
            return locDetList
                .GroupBy(q => new { Item = q.Item, Location = q.Location })
                .Select(q => new InventoryBalance
                {
                    SnapTime = snapTime,
                    Item = q.Key.Item,
                    Location = q.Key.Location,
                    Qty = Convert.ToDouble(q.Sum(r => r.ATPQty))
                })
                .ToList();
        }

        #endregion
    }
}
