/*
 * Builds HuStatus records from five set queries run up front: the units, their lot details, the
 * locations of those lots, the open notice location lines and the notice lines those point to. It
 * then joins the results in memory for each unit, so the query count does not grow with the number
 * of ids. The single-id overload wraps the list overload and substitutes a status holding only the
 * id and None when the unit is not found.
 */
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.VIEW;

namespace com.Daldezo.Service.Impl
{
    public class HuMgrImpl : BaseMgr, IHuMgr
    {
        public IGenericMgr genericMgr { get; set; }

        /// <summary>
        /// Reads each handling unit and the stock that holds it: in a location while a lot of
        /// that unit has stock, in transit while an open location line of a notice carries it,
        /// otherwise in none.
        /// </summary>
        public IList<HuStatus> GetHuStatus(IList<string> huIdList)
        {
            // Ids with no Hu row yield no entry. Each later FindAllIn returns an empty list
            // without querying when its value list is empty.
            IList<Hu> huList = genericMgr.FindAllIn<Hu>("from Hu where HuId in (?", huIdList);
            IList<LocationLotDetail> lotList = genericMgr.FindAllIn<LocationLotDetail>("from LocationLotDetail where HuId in (?", huIdList);
            // Only the locations of the lots found are loaded, each code once.
            IList<Location> locationList = genericMgr.FindAllIn<Location>("from Location where Code in (?", lotList.Select(l => l.Location).Distinct());
            // The false binds to IsClose, ahead of the in-list of ids.
            IList<IpLocationDetail> transitList = genericMgr.FindAllIn<IpLocationDetail>("from IpLocationDetail where IsClose = ? and HuId in (?", huIdList, new object[] { false });
            IList<IpDetail> transitIpDetailList = genericMgr.FindAllIn<IpDetail>("from IpDetail where Id in (?", transitList.Select(t => (object)t.IpDetailId).Distinct());
            IList<HuStatus> huStatusList = new List<HuStatus>();
            foreach (Hu hu in huList)
            {
                HuStatus huStatus = new HuStatus();
                huStatus.HuId = hu.HuId;
                huStatus.Item = hu.Item;
                huStatus.LotNo = hu.LotNo;
                huStatus.Uom = hu.Uom;
                huStatus.BaseUom = hu.BaseUom;
                huStatus.UnitQty = hu.UnitQty;
                huStatus.Qty = hu.Qty;
                huStatus.QualityType = hu.QualityType;
                // None stays the status unless a lot or an open notice line is found below.
                huStatus.Status = com.Daldezo.CodeMaster.HuStatus.None;
                // When several lot rows carry the unit, the first one returned wins. That lot's
                // quality type then replaces the unit's own quality type.
                LocationLotDetail lot = lotList.FirstOrDefault(l => l.HuId == hu.HuId);
                if (lot != null)
                {
                    huStatus.Status = com.Daldezo.CodeMaster.HuStatus.InLocation;
                    huStatus.Location = lot.Location;
                    huStatus.Region = locationList.Where(l => l.Code == lot.Location).Select(l => l.Region).FirstOrDefault();
                    huStatus.QualityType = lot.QualityType;
                    huStatus.IsConsignment = lot.IsConsignment;
                    huStatus.PlanBill = lot.PlanBill;
                    huStatus.IsFreeze = lot.IsFreeze;
                    huStatus.OccupyType = lot.OccupyType;
                    huStatus.OccupyReferenceNo = lot.OccupyReferenceNo;
                }
                IpLocationDetail transit = transitList.FirstOrDefault(t => t.HuId == hu.HuId);
                // Stock in a location takes precedence. A unit with both a lot and an open notice
                // line is InLocation; for example, a unit with a lot in L1 reports L1 and no
                // transit locations.
                if (lot == null && transit != null)
                {
                    // Single expects exactly one loaded notice line with that id and throws
                    // otherwise.
                    IpDetail ipDetail = transitIpDetailList.Single(d => d.Id == transit.IpDetailId);
                    huStatus.Status = com.Daldezo.CodeMaster.HuStatus.InTransit;
                    huStatus.LocationFrom = ipDetail.LocationFrom;
                    huStatus.LocationTo = ipDetail.LocationTo;
                }
                huStatusList.Add(huStatus);
            }
            return huStatusList;
        }

        /// <summary>
        /// A unit that is not found still yields a status holding the id and None, so callers never
        /// get null.
        /// </summary>
        public HuStatus GetHuStatus(string huId)
        {
            HuStatus huStatus = GetHuStatus(new List<string> { huId }).SingleOrDefault();
            return huStatus ?? new HuStatus { HuId = huId, Status = com.Daldezo.CodeMaster.HuStatus.None };
        }
    }
}
