/*
 * Implements packing, which turns loose stock at a location into stock held under a handling-unit
 * barcode, and unpacking, which does the reverse. Both public flows first load the barcode
 * statuses in one batch and check each request, collecting every problem into one
 * BusinessException that is thrown before any stock is touched. They then post an issue through
 * RecordInventory followed by a matching receipt, and write LocationTransaction rows for each
 * side. Quantities sent to RecordInventory are in base units (barcode Qty times UnitQty); the
 * location transactions divide by UnitQty to get back to the barcode's unit of measure.
 */
namespace com.Daldezo.Service.Impl
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using AutoMapper;
    using Castle.Services.Transaction;
    using com.Daldezo.Entity;
    using com.Daldezo.Entity.ACC;
    using com.Daldezo.Entity.BIL;
    using com.Daldezo.Entity.Exception;
    using com.Daldezo.Entity.INV;
    using com.Daldezo.Entity.MD;
    using com.Daldezo.Entity.ORD;
    using com.Daldezo.Entity.VIEW;
    using NHibernate;
    using CodeMaster = com.Daldezo.CodeMaster;
    using Expression = NHibernate.Criterion.Expression;
    using com.Daldezo.Entity.MRP;
    using NHibernate.Transform;


    [Transactional]
    public partial class LocationDetailMgrImpl : BaseMgr, ILocationDetailMgr
    {
        #region 装箱
        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InventoryPack(IList<InventoryPack> inventoryPackList, DateTime effectiveDate)
        {
            // One batched status lookup for all requested barcodes, so the loop below matches in
            // memory instead of querying once per pack.
            IList<HuStatus> huStatusList = huMgr.GetHuStatus(inventoryPackList.Select(i => i.HuId).ToList());

            BusinessException businessException = new BusinessException();
            foreach (InventoryPack inventoryPack in inventoryPackList)
            {
                // SingleOrDefault throws if the status list holds two entries for the same HuId,
                // so duplicate barcodes must not reach this point.
                HuStatus currentHu = huStatusList.Where(hs => hs.HuId == inventoryPack.HuId).SingleOrDefault();
                if (currentHu == null)
                {
                    // A missing barcode skips the remaining checks, because they all read
                    // currentHu and would fail on null.
                    businessException.AddMessage("条码{0}不存在。", inventoryPack.HuId);
                    continue;
                }
                if (currentHu.Status == CodeMaster.HuStatus.InLocation)
                {
                    businessException.AddMessage("条码{0}已经在库位{1}中，不能装箱。", currentHu.HuId, currentHu.Location);
                }
                if (currentHu.Status == CodeMaster.HuStatus.InTransit)
                {
                    businessException.AddMessage("条码{0}为库位{1}至库位{2}的在途库存，不能装箱。", currentHu.HuId, currentHu.LocationFrom, currentHu.LocationTo);
                }
                // Any pack that asks for occupied stock is rejected, so by the second loop every
                // OccupyType assigned below is None.
                if (inventoryPack.OccupyType != CodeMaster.OccupyType.None)
                {
                    businessException.AddMessage("零件{0}的库存已经被占用，不能装箱。", currentHu.Item);
                }

                // Set even on pack requests that failed a check; this does no harm because the
                // exception below stops the method before the value is used.
                inventoryPack.CurrentHu = currentHu;
            }

            // Validation is all-or-nothing: one bad pack stops the whole batch, and the caller
            // gets every message at once.
            if (businessException.HasMessage)
            {
                throw businessException;
            }

            // Locations are loaded in one batch, and Single below throws if a pack's location code
            // is missing or matches more than one loaded location.
            IList<Location> locationList = BatchLoadLocations(inventoryPackList.Select(i => i.Location).ToList());

            IList<InventoryTransaction> list = new List<InventoryTransaction>();
            foreach (InventoryPack inventoryPack in inventoryPackList)
            {
                inventoryPack.CurrentLocation = locationList.Where(l => l.Code == inventoryPack.Location).Single();

                InventoryIO inventoryIO = new InventoryIO();

                IList<InventoryTransaction> inventoryTransactionList = new List<InventoryTransaction>();
                // When explicit lot detail ids are given, each one is issued by id, with only the
                // id and effective date set; otherwise loose stock is issued by location, item and
                // quality below.
                if (inventoryPack.LocationLotDetailIdList != null && inventoryPack.LocationLotDetailIdList.Count > 0)
                {
                    foreach (int id in inventoryPack.LocationLotDetailIdList)
                    {
                        inventoryIO.LocationLotDetailId = id;
                        inventoryIO.EffectiveDate = effectiveDate;

                        ((List<InventoryTransaction>)inventoryTransactionList).AddRange(RecordInventory(inventoryIO));
                    }
                }
                else
                {
                    inventoryIO.Location = inventoryPack.Location;
                    inventoryIO.Item = inventoryPack.CurrentHu.Item;
                    inventoryIO.HuId = null;
                    // Negative because this is the issue side; for example, a barcode with Qty 10
                    // and UnitQty 12 issues -120 base units.
                    inventoryIO.Qty = -inventoryPack.CurrentHu.Qty * inventoryPack.CurrentHu.UnitQty;
                    inventoryIO.LotNo = null;
                    inventoryIO.QualityType = inventoryPack.CurrentHu.QualityType;
                    inventoryIO.IsATP = inventoryPack.CurrentHu.QualityType == CodeMaster.QualityType.Qualified;
                    inventoryIO.IsFreeze = false;
                    inventoryIO.IsCreatePlanBill = false;
                    inventoryIO.IsConsignment = false;
                    inventoryIO.PlanBill = null;
                    inventoryIO.ActingBill = null;
                    inventoryIO.TransactionType = CodeMaster.TransactionType.PACK_ISS;
                    inventoryIO.OccupyType = inventoryPack.OccupyType;
                    inventoryIO.OccupyReferenceNo = inventoryPack.OccupyReferenceNo;
                    inventoryIO.IsVoid = false;
                    inventoryIO.EffectiveDate = effectiveDate;

                    //先占用简单点的库存，占用之后非寄售的库存够本次装箱吗
                    IList<LocationLotDetail> locationLotDetailList = genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetPlusInventory",
                        new object[] { inventoryIO.Location, inventoryIO.Item, inventoryIO.QualityType, inventoryIO.OccupyType, false }
                        , new NHibernate.Type.IType[] { NHibernateUtil.String, NHibernateUtil.String, NHibernateUtil.Int16, NHibernateUtil.Int16, NHibernateUtil.Boolean });
                    // Checks only the non-consignment stock returned by the named query (last
                    // parameter false). For example, lots summing to 100 against an issue of -120
                    // give 100 + -120 = -20 < 0, so the pack fails. If no lots come back, or they
                    // sum to zero or less, the check is skipped and RecordInventory decides.
                    if (locationLotDetailList.Count > 0 && locationLotDetailList.Sum(l => l.Qty) > 0
                        && (locationLotDetailList.Sum(l => l.Qty) + inventoryIO.Qty < 0))
                    {
                        businessException.AddMessage("零件{0}非寄售的库存数量{1}不足本次装箱条码{2}的数量", inventoryIO.Item, locationLotDetailList.Sum(l => l.Qty).ToString(), inventoryPack.HuId);
                        // Thrown inside the loop, after earlier packs in this call may already
                        // have posted stock; those writes happen inside the same required
                        // transaction.
                        throw businessException;
                    }

                    inventoryTransactionList = RecordInventory(inventoryIO);
                }

                // Manual settlement is tried on the issued loose stock before the barcode stock is
                // created from it.
                TryManualSettleBill(inventoryTransactionList, effectiveDate);

                ((List<InventoryTransaction>)list).AddRange(inventoryTransactionList);

                //标识条码的转移事务
                RecordLocationTransaction(inventoryPack, effectiveDate, inventoryTransactionList, true);

                //生成条码在库存
                InventoryIO huIO = new InventoryIO();
                huIO.Location = inventoryPack.Location;
                huIO.Item = inventoryPack.CurrentHu.Item;
                huIO.HuId = inventoryPack.CurrentHu.HuId;
                huIO.LotNo = inventoryPack.CurrentHu.LotNo;
                huIO.Qty = inventoryPack.CurrentHu.Qty * inventoryPack.CurrentHu.UnitQty;
                huIO.QualityType = inventoryPack.CurrentHu.QualityType;
                huIO.IsATP = inventoryPack.CurrentHu.QualityType == CodeMaster.QualityType.Qualified;
                huIO.IsFreeze = false;
                huIO.IsCreatePlanBill = false;
                // The new barcode stock inherits its consignment flag from the first issue
                // transaction, and the plan bill only when that flag is set. This assumes the
                // issue produced at least one transaction.
                huIO.IsConsignment = inventoryTransactionList.Select(i => i.IsConsignment).First();
                huIO.PlanBill = huIO.IsConsignment ? inventoryTransactionList[0].PlanBill : null;
                huIO.ActingBill = null;
                huIO.TransactionType = CodeMaster.TransactionType.PACK_RCT;
                huIO.OccupyType = inventoryPack.OccupyType;
                huIO.OccupyReferenceNo = inventoryPack.OccupyReferenceNo;
                huIO.IsVoid = false;
                huIO.EffectiveDate = effectiveDate;

                // The receipt carries the HuId and LotNo, which is what makes the packed quantity
                // barcode stock instead of loose stock.
                IList<InventoryTransaction> huInventoryTransactionList = RecordInventory(huIO);

                //记录条码的转移事务
                RecordLocationTransaction(inventoryPack, effectiveDate, huInventoryTransactionList, false);

                ((List<InventoryTransaction>)list).AddRange(huInventoryTransactionList);
            }

            return list;
        }

        /// <summary>
        /// Writes one LocationTransaction per distinct (IsConsignment, PlanBill, ActingBill) group
        /// of the given inventory transactions, then links each group's transactions to its row
        /// through RecordLocationTransactionDetail. isIssue chooses the out/PACK_ISS form without
        /// HuId or LotNo, or the in/PACK_RCT form with the barcode's HuId and LotNo.
        /// </summary>
        private void RecordLocationTransaction(InventoryPack inventoryPack, DateTime effectiveDate, IList<InventoryTransaction> inventoryTransactionList, bool isIssue)
        {
            // Captured once so that every row written by this call shares the same CreateDate.
            DateTime dateTimeNow = DateTime.Now;
            // Grouping keeps consignment and billed quantities separate. For example, issue
            // transactions of -80 (non-consignment) and -40 (consignment, plan bill 7) give two
            // LocationTransaction rows.
            var inventoryTransactionGroupList = from trans in inventoryTransactionList
                                                group trans by new { trans.IsConsignment, trans.PlanBill, trans.ActingBill } into result
                                                select new { result.Key.IsConsignment, result.Key.PlanBill, result.Key.ActingBill, Qty = result.Sum(trans => trans.Qty), PlanBillQty = result.Sum(trans => trans.PlanBillQty), ActingBillQty = result.Sum(trans => trans.ActingBillQty), InventoryTransactionList = result.ToList() };
            foreach (var inventoryTransactionGroup in inventoryTransactionGroupList)
            {
                LocationTransaction locationTransaction = new LocationTransaction();
                locationTransaction.Item = inventoryPack.CurrentHu.Item;
                locationTransaction.Uom = inventoryPack.CurrentHu.Uom;
                locationTransaction.BaseUom = inventoryPack.CurrentHu.BaseUom;
                // Turns base units back into barcode units: a group sum of -120 with UnitQty 12 is
                // stored as -10.
                locationTransaction.Qty = inventoryTransactionGroup.Qty / inventoryPack.CurrentHu.UnitQty;
                locationTransaction.UnitQty = inventoryPack.CurrentHu.UnitQty;
                locationTransaction.IsConsignment = inventoryTransactionGroup.IsConsignment;
                // A plan bill is copied only for consignment groups; its quantity below is still
                // divided and stored either way.
                if (inventoryTransactionGroup.IsConsignment && inventoryTransactionGroup.PlanBill.HasValue)
                {
                    locationTransaction.PlanBill = inventoryTransactionGroup.PlanBill.Value;
                }
                locationTransaction.PlanBillQty = inventoryTransactionGroup.PlanBillQty / inventoryPack.CurrentHu.UnitQty;
                if (inventoryTransactionGroup.ActingBill.HasValue)
                {
                    locationTransaction.ActingBill = inventoryTransactionGroup.ActingBill.Value;
                }
                locationTransaction.ActingBillQty = inventoryTransactionGroup.ActingBillQty / inventoryPack.CurrentHu.UnitQty;
                locationTransaction.QualityType = inventoryPack.CurrentHu.QualityType;
                locationTransaction.HuId = isIssue ? null : inventoryPack.CurrentHu.HuId;
                locationTransaction.LotNo = isIssue ? null : inventoryPack.CurrentHu.LotNo;
                locationTransaction.TransactionType = isIssue ? CodeMaster.TransactionType.PACK_ISS : CodeMaster.TransactionType.PACK_RCT;
                locationTransaction.IOType = isIssue ? CodeMaster.TransactionIOType.Out : CodeMaster.TransactionIOType.In;
                // Pack and unpack do not move stock, so the from and to party and location are the
                // same.
                locationTransaction.PartyFrom = inventoryPack.CurrentLocation.Region;
                locationTransaction.PartyTo = inventoryPack.CurrentLocation.Region;
                locationTransaction.LocationFrom = inventoryPack.Location;
                locationTransaction.LocationTo = inventoryPack.Location;
                locationTransaction.LocationIOReason = string.Empty;
                locationTransaction.EffectiveDate = effectiveDate;
                locationTransaction.CreateUserId = SecurityContextHolder.Get().Id;
                locationTransaction.CreateDate = dateTimeNow;
                genericMgr.Create(locationTransaction);

                this.RecordLocationTransactionDetail(locationTransaction, inventoryTransactionGroup.InventoryTransactionList);
            }
        }
        #endregion

        #region 拆箱
        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InventoryUnPack(IList<InventoryUnPack> inventoryUnPackList)
        {
            // Convenience overload that uses the current time as the effective date.
            return InventoryUnPack(inventoryUnPackList, System.DateTime.Now);
        }

        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InventoryUnPack(IList<InventoryUnPack> inventoryUnPackList, DateTime effectiveDate)
        {
            // Same batched status lookup and collect-then-throw validation as packing.
            IList<HuStatus> huStatusList = huMgr.GetHuStatus(inventoryUnPackList.Select(i => i.HuId).ToList());

            BusinessException businessException = new BusinessException();
            foreach (InventoryUnPack inventoryUnPack in inventoryUnPackList)
            {
                HuStatus currentHu = huStatusList.Where(hs => hs.HuId == inventoryUnPack.HuId).SingleOrDefault();

                if (currentHu == null)
                {
                    businessException.AddMessage("条码{0}不存在。", inventoryUnPack.HuId);
                    // A missing barcode skips the remaining checks, because they read currentHu.
                    continue;
                }

                // Only barcodes in a location can be unpacked; in-transit barcodes and barcodes
                // with status None are both rejected.
                if (currentHu.Status == CodeMaster.HuStatus.InTransit)
                {
                    businessException.AddMessage("条码{0}为库位{1}至库位{2}的在途库存，不能拆箱。", currentHu.HuId, currentHu.LocationFrom, currentHu.LocationTo);
                }

                if (currentHu.Status == CodeMaster.HuStatus.None)
                {
                    businessException.AddMessage("条码{0}已经不在任何库位中，不能拆箱。", currentHu.HuId);
                }
                if (currentHu.IsConsignment)
                {
                    int userId = SecurityContextHolder.Get().Id;//当前操作用户Id
                    // isVAUserCs is true when the current user has no row for the
                    // Client_UnPackAllowCs permission, and only then is a consignment barcode
                    // rejected.
                    bool isVAUserCs = this.genericMgr.FindAll<UserPermissionView>(" from UserPermissionView as u where u.UserId=? and u.PermissionCode='Client_UnPackAllowCs' ", userId).Count == 0;
                    if (isVAUserCs)
                    {
                        businessException.AddMessage("寄售的条码{0}不能拆箱。", currentHu.HuId);
                    }
                }


                inventoryUnPack.CurrentHu = currentHu;

            }

            if (businessException.HasMessage)
            {
                throw businessException;
            }

            IList<InventoryTransaction> list = new List<InventoryTransaction>();
            foreach (InventoryUnPack inventoryUnPack in inventoryUnPackList)
            {
                // Issues the whole barcode quantity, keyed by HuId and LotNo, from the barcode's
                // own location. Freeze, consignment, plan bill and occupation are taken from the
                // barcode status rather than set to defaults as in packing.
                InventoryIO inventoryIO = new InventoryIO();
                inventoryIO.Location = inventoryUnPack.CurrentHu.Location;
                inventoryIO.Item = inventoryUnPack.CurrentHu.Item;
                inventoryIO.HuId = inventoryUnPack.CurrentHu.HuId;
                // Negative issue in base units, for example Qty 10 times UnitQty 12 gives -120.
                inventoryIO.Qty = -inventoryUnPack.CurrentHu.Qty * inventoryUnPack.CurrentHu.UnitQty;
                inventoryIO.LotNo = inventoryUnPack.CurrentHu.LotNo;
                inventoryIO.QualityType = inventoryUnPack.CurrentHu.QualityType;
                inventoryIO.IsATP = inventoryUnPack.CurrentHu.QualityType == CodeMaster.QualityType.Qualified;
                inventoryIO.IsFreeze = inventoryUnPack.CurrentHu.IsFreeze;
                inventoryIO.IsCreatePlanBill = false;
                inventoryIO.IsConsignment = inventoryUnPack.CurrentHu.IsConsignment;
                inventoryIO.PlanBill = inventoryUnPack.CurrentHu.PlanBill;
                inventoryIO.ActingBill = null;
                inventoryIO.TransactionType = CodeMaster.TransactionType.PACK_ISS;
                inventoryIO.OccupyType = inventoryUnPack.CurrentHu.OccupyType;
                inventoryIO.OccupyReferenceNo = inventoryUnPack.CurrentHu.OccupyReferenceNo;
                inventoryIO.IsVoid = false;
                inventoryIO.EffectiveDate = effectiveDate;

                IList<InventoryTransaction> inventoryTransactionList = RecordInventory(inventoryIO);

                ((List<InventoryTransaction>)list).AddRange(inventoryTransactionList);

                // Records the out side, grouped the same way as in packing.
                RecordLocationTransaction(inventoryUnPack, effectiveDate, inventoryTransactionList, true);

                //去掉条码的编码,再建立条码有效的库存
                InventoryIO huIO = new InventoryIO();
                huIO.Location = inventoryUnPack.CurrentHu.Location;
                huIO.Item = inventoryUnPack.CurrentHu.Item;
                huIO.HuId = null;
                huIO.LotNo = null;
                // Positive counterpart of the issue, so the net change at the location is zero:
                // -120 out as barcode stock, +120 in as loose stock.
                huIO.Qty = inventoryUnPack.CurrentHu.Qty * inventoryUnPack.CurrentHu.UnitQty;
                huIO.QualityType = inventoryUnPack.CurrentHu.QualityType;
                huIO.IsATP = inventoryUnPack.CurrentHu.QualityType == CodeMaster.QualityType.Qualified;
                huIO.IsFreeze = inventoryUnPack.CurrentHu.IsFreeze;
                huIO.IsCreatePlanBill = false;
                huIO.IsConsignment = inventoryUnPack.CurrentHu.IsConsignment;
                huIO.PlanBill = inventoryUnPack.CurrentHu.PlanBill;
                huIO.ActingBill = null;
                huIO.TransactionType = CodeMaster.TransactionType.PACK_RCT;
                huIO.OccupyType = inventoryUnPack.CurrentHu.OccupyType;
                huIO.OccupyReferenceNo = inventoryUnPack.CurrentHu.OccupyReferenceNo;
                huIO.IsVoid = false;
                huIO.EffectiveDate = effectiveDate;

                // The issue transactions were already added to list above, so the variable can be
                // reused for the receipt result.
                inventoryTransactionList = RecordInventory(huIO);

                RecordLocationTransaction(inventoryUnPack, effectiveDate, inventoryTransactionList, false);

                ((List<InventoryTransaction>)list).AddRange(inventoryTransactionList);
            }

            // Returns issue and receipt transactions for every barcode, in request order, with the
            // issue first for each barcode.
            return list;
        }
        #endregion
    }

}
