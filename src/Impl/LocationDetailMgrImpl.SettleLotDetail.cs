/*
 * Settles consignment stock lot by lot: it loads the requested lot details, rejects the whole
 * batch unless every lot is consignment stock with a plan bill, then loads those plan bills and
 * locations in bulk. For each lot it settles the plan bill through billMgr and writes a paired
 * outbound-consignment and inbound-owned location transaction at the same location. It then clears
 * the lot's consignment flags. All records share one timestamp and the current user, and the
 * method is marked to run inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.VIEW;
using com.Daldezo.Entity.INV;
using Castle.Services.Transaction;
using com.Daldezo.Entity.ACC;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Entity.SCM;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.BIL;
using System.Collections.Concurrent;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Persistence;

namespace com.Daldezo.Service.Impl
{
    public partial class LocationDetailMgrImpl : BaseMgr, ILocationDetailMgr
    {
        /// <summary>
        /// Query text selecting lot details by handling unit id through one positional parameter.
        /// </summary>
        private static string SelectHuStatement = "from LocationLotDetail where HuId = ?";

        #region Public Methods
        /// <summary>
        /// Converts each consignment lot into owned stock by settling its plan bill and recording
        /// the change of ownership.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void SettleLocaitonLotDetail(List<long> locationLotDetIdList)
        {
            // One timestamp is reused for the bill settlement, both transactions and their
            // effective dates, so every record of a run carries the same time.
            DateTime dateTimeNow = DateTime.Now;
            User currentUser = SecurityContextHolder.Get();
            IList<LocationLotDetail> locationLotDetailList = genericMgr.FindAllIn<LocationLotDetail>(" from LocationLotDetail where Id in(?"
                    , locationLotDetIdList.Select(p => (object)p));
            // Validation runs before any lot is settled, so one bad id rejects the whole batch
            // with a BusinessException and nothing is written. It also guarantees that
            // PlanBill.Value below is never read from a null.
            if (locationLotDetailList.Any(p => !p.IsConsignment || p.PlanBill == null))
            {
                throw new BusinessException("不是寄售库存不能结算");
            }
            // Plan bills are fetched in one query and keyed by Id; the lookup in the loop throws
            // if a lot refers to a bill that was not returned.
            Dictionary<int, PlanBill> planBillDict = genericMgr.FindAllIn<PlanBill>(" from PlanBill where Id in(?"
                    , locationLotDetailList.Select(p => (object)p.PlanBill.Value)).ToDictionary(d => d.Id);
            // Locations are keyed by Code so the loop can read each lot's Region without another
            // query.
            Dictionary<string, Location> locationDict = genericMgr.FindAllIn<Location>(" from Location where Code in(?"
                    , locationLotDetailList.Select(p => p.Location).Distinct()).ToDictionary(d => d.Code);
            foreach (LocationLotDetail locationLotDetail in locationLotDetailList)
            {
                PlanBill planBill = planBillDict[locationLotDetail.PlanBill.Value];
                // Converts the lot quantity into the bill's unit; for example Qty 12 with
                // UnitQty 4 settles 3.
                planBill.CurrentActingQty = locationLotDetail.Qty / planBill.UnitQty;
                // Location and handling unit reach SettleBill through the plan bill together with
                // the quantity set above.
                planBill.CurrentLocation = locationLotDetail.Location;
                planBill.CurrentHuId = locationLotDetail.HuId;

                // The returned settlement supplies the ActingBill that is recorded on the inbound
                // transaction.
                SettleBillTransaction billTransaction = this.billMgr.SettleBill(planBill, dateTimeNow);

                Location l = locationDict[locationLotDetail.Location];

                // A blank base unit is filled from the cached item, and the value is saved along
                // with the update at the end of the loop.
                if (string.IsNullOrWhiteSpace(locationLotDetail.BaseUom))
                {
                    locationLotDetail.BaseUom = this.itemMgr.GetCacheItem(locationLotDetail.Item).Uom;
                }

                // The outbound record takes the lot out of consignment stock, still linked to its
                // plan bill and with no acting bill.
                LocationTransaction olocationTransaction = new LocationTransaction();
                olocationTransaction.OrderNo = locationLotDetail.Id.ToString();
                olocationTransaction.Item = locationLotDetail.Item;
                olocationTransaction.Uom = locationLotDetail.BaseUom;
                olocationTransaction.BaseUom = locationLotDetail.BaseUom;
                // For a lot Qty of 12 this records -12, and the inbound record adds +12, so
                // on-hand quantity is unchanged.
                olocationTransaction.Qty = -locationLotDetail.Qty;
                // The quantity is already in the base unit, so the unit factor is 1.
                olocationTransaction.UnitQty = 1;
                olocationTransaction.IsConsignment = true;
                olocationTransaction.PlanBill = locationLotDetail.PlanBill.Value;
                olocationTransaction.PlanBillQty = locationLotDetail.Qty;
                olocationTransaction.ActingBill = 0;
                olocationTransaction.ActingBillQty = 0;
                olocationTransaction.QualityType = locationLotDetail.QualityType;
                olocationTransaction.HuId = locationLotDetail.HuId;
                olocationTransaction.LotNo = locationLotDetail.LotNo;
                olocationTransaction.LocationIOReason = "寄售出";
                olocationTransaction.TransactionType = TransactionType.ISS_CONSIGNMENT;
                olocationTransaction.IOType = TransactionIOType.Out;
                olocationTransaction.PartyFrom = l.Region;
                // Party and location are identical on both sides because the stock does not move;
                // only its ownership changes.
                olocationTransaction.PartyTo = l.Region;
                olocationTransaction.LocationFrom = locationLotDetail.Location;
                olocationTransaction.LocationTo = locationLotDetail.Location;
                olocationTransaction.EffectiveDate = dateTimeNow;
                olocationTransaction.CreateUserId = currentUser.Id;
                olocationTransaction.CreateDate = dateTimeNow;
                this.genericMgr.Create(olocationTransaction);

                // The inbound record returns the same quantity as owned stock, linked to the
                // acting bill instead of the plan bill.
                LocationTransaction nlocationTransaction = new LocationTransaction();
                nlocationTransaction.OrderNo = locationLotDetail.Id.ToString();
                nlocationTransaction.Item = locationLotDetail.Item;
                nlocationTransaction.Uom = locationLotDetail.BaseUom;
                nlocationTransaction.BaseUom = locationLotDetail.BaseUom;
                nlocationTransaction.Qty = locationLotDetail.Qty;
                nlocationTransaction.UnitQty = 1;
                nlocationTransaction.IsConsignment = false;
                nlocationTransaction.PlanBill = 0;
                nlocationTransaction.PlanBillQty = 0;
                nlocationTransaction.ActingBill = billTransaction.ActingBill;
                nlocationTransaction.ActingBillQty = locationLotDetail.Qty;
                nlocationTransaction.QualityType = locationLotDetail.QualityType;
                nlocationTransaction.HuId = locationLotDetail.HuId;
                nlocationTransaction.LotNo = locationLotDetail.LotNo;
                nlocationTransaction.LocationIOReason = "自有入";
                nlocationTransaction.TransactionType = TransactionType.RCT_CONSIGNMENT;
                nlocationTransaction.IOType = TransactionIOType.In;
                nlocationTransaction.PartyFrom = l.Region;
                nlocationTransaction.PartyTo = l.Region;
                nlocationTransaction.LocationFrom = locationLotDetail.Location;
                nlocationTransaction.LocationTo = locationLotDetail.Location;
                nlocationTransaction.EffectiveDate = dateTimeNow;
                nlocationTransaction.CreateUserId = currentUser.Id;
                nlocationTransaction.CreateDate = dateTimeNow;
                this.genericMgr.Create(nlocationTransaction);

                // With the flag and plan bill cleared, a second settlement of this lot would fail
                // the check above.
                locationLotDetail.IsConsignment = false;
                locationLotDetail.PlanBill = null;
                genericMgr.Update(locationLotDetail);
            }
        }
        #endregion
    }
}
