/*
 * Validates and posts handling-unit repacking, and marks handling units as picked off their bins.
 * During a repack, source handling units are taken out of stock and target handling units are put
 * into stock in the same location. Each inventory change is also written as location transactions,
 * one per consignment and bill group. The two RecordLocationTransaction overloads share the same
 * grouping and quantity conversion but take location and handling-unit data from different
 * sources. InventoryPick flags each handling unit's lot detail as picked, logs a pick transaction,
 * then clears the bin.
 */
using System;
using System.Collections.Generic;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.VIEW;
using System.Linq;
using Castle.Services.Transaction;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity;
using com.Daldezo.CodeMaster;
using System.Transactions;
using Castle.Windsor;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.BIL;
using com.Daldezo.Entity.SCM;
using com.Daldezo.Entity.PRD;

namespace com.Daldezo.Service.Impl
{
    public partial class LocationDetailMgrImpl : BaseMgr, ILocationDetailMgr
    {
        /// <summary>
        /// Writes location transactions for an InventoryUnPack, using the handling unit's own
        /// region and location as both source and destination.
        /// </summary>
        private void RecordLocationTransaction(InventoryUnPack inventoryUnPack, DateTime effectiveDate, IList<InventoryTransaction> inventoryTransactionList, bool isIssue)
        {
            DateTime now = DateTime.Now;
            // Groups by consignment flag, plan bill and acting bill, so there is one
            // LocationTransaction per distinct combination, with quantities summed across that
            // group.
            foreach (var inventoryTransaction in inventoryTransactionList.GroupBy(trans => new { trans.IsConsignment, trans.PlanBill, trans.ActingBill })
                .Select(result => new { result.Key.IsConsignment, result.Key.PlanBill, result.Key.ActingBill,
                    Qty = result.Sum(trans => trans.Qty), PlanBillQty = result.Sum(trans => trans.PlanBillQty), ActingBillQty = result.Sum(trans => trans.ActingBillQty), InventoryTransactionList = result.ToList() }))
            {
                LocationTransaction lt = new LocationTransaction();

                lt.Item = inventoryUnPack.CurrentHu.Item;
                lt.Uom = inventoryUnPack.CurrentHu.Uom;
                lt.BaseUom = inventoryUnPack.CurrentHu.BaseUom;
                // Inventory quantities are in base units, so dividing by UnitQty gives
                // handling-unit units; for example, 120 base with UnitQty 12 gives 10.
                lt.Qty = inventoryTransaction.Qty / inventoryUnPack.CurrentHu.UnitQty;
                lt.UnitQty = inventoryUnPack.CurrentHu.UnitQty;

                lt.IsConsignment = inventoryTransaction.IsConsignment;
                // PlanBill is copied only for consignment groups that have one, so non-consignment
                // rows keep the entity's default.
                if (inventoryTransaction.IsConsignment && inventoryTransaction.PlanBill.HasValue)
                {
                    lt.PlanBill = inventoryTransaction.PlanBill.Value;
                }
                lt.PlanBillQty = inventoryTransaction.PlanBillQty / inventoryUnPack.CurrentHu.UnitQty;
                if (inventoryTransaction.ActingBill.HasValue)
                {
                    lt.ActingBill = inventoryTransaction.ActingBill.Value;
                }
                lt.ActingBillQty = inventoryTransaction.ActingBillQty / inventoryUnPack.CurrentHu.UnitQty;

                lt.QualityType = inventoryUnPack.CurrentHu.QualityType;
                // Only the issue side keeps the handling unit's HuId and LotNo; the receipt side
                // records them as null.
                lt.HuId = isIssue ? inventoryUnPack.CurrentHu.HuId : null;
                lt.LotNo = isIssue ? inventoryUnPack.CurrentHu.LotNo : null;
                lt.TransactionType = isIssue ? TransactionType.UNPACK : TransactionType.REPACK;
                lt.IOType = isIssue ? TransactionIOType.Out : TransactionIOType.In;

                lt.PartyFrom = inventoryUnPack.CurrentHu.Region;
                lt.PartyTo = inventoryUnPack.CurrentHu.Region;
                lt.LocationFrom = inventoryUnPack.CurrentHu.Location;
                lt.LocationTo = inventoryUnPack.CurrentHu.Location;
                lt.LocationIOReason = string.Empty;
                lt.EffectiveDate = effectiveDate;
                lt.CreateUserId = SecurityContextHolder.Get().Id;
                lt.CreateDate = now;

                #region GenerateId
                // The row is created here, inside the GenerateId region, before the details are
                // recorded, so the details can be attached to the saved transaction.
                genericMgr.Create(lt);
                #endregion

                // Links the grouped inventory transactions to the location transaction just saved.
                this.RecordLocationTransactionDetail(lt, inventoryTransaction.InventoryTransactionList);
            }
        }
        #region 包装转换
        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InventoryRePack(IList<InventoryRePack> inventoryRePackList)
        {
            // Uses the current time as the effective date.
            return InventoryRePack(inventoryRePackList, DateTime.Now);
        }

        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InventoryRePack(IList<InventoryRePack> inventoryRePackList, DateTime effectiveDate)
        {
            #region 验证
            // Fetches the status of every listed handling unit in one call, then matches each
            // entry by HuId.
            IList<com.Daldezo.Entity.VIEW.HuStatus> huStatusList = huMgr.GetHuStatus(inventoryRePackList.Select(i => i.HuId).ToList());
            BusinessException businessException = new BusinessException();
            foreach (var inventoryRePack in inventoryRePackList)
            {
                // SingleOrDefault throws if more than one status shares the same HuId.
                var huStatus = (from hs in huStatusList
                                where hs.HuId == inventoryRePack.HuId
                                select hs).SingleOrDefault();
                // An unknown handling unit aborts at once, while every later check only adds a
                // message so that all problems are reported together.
                if (huStatus == null)
                {
                    businessException.AddMessage("条码{0}不存在。", inventoryRePack.HuId);
                    throw businessException;
                }
                else
                {
                    // Source handling units must be in a location, not in transit and not
                    // occupied.
                    if (inventoryRePack.Type == RePackType.UnPack)
                    {
                        if (huStatus.Status == com.Daldezo.CodeMaster.HuStatus.InTransitInventory)
                        {
                            businessException.AddMessage("条码{0}为库位{1}至库位{2}的在途库存，不能翻箱。", huStatus.HuId, huStatus.LocationFrom, huStatus.LocationTo);
                        }
                        if (huStatus.Status == com.Daldezo.CodeMaster.HuStatus.NotInLocation)
                        {
                            businessException.AddMessage("条码{0}已经不在任何库位中，不能翻箱。", huStatus.HuId);
                        }
                        if (huStatus.OccupyType != OccupyType.None)
                        {
                            businessException.AddMessage("条码{0}已经被占用，不能翻箱。", huStatus.HuId);
                        }
                    }
                    else
                    {
                        // Target handling units must not already be in a location or in transit.
                        if (huStatus.Status == com.Daldezo.CodeMaster.HuStatus.InLocation)
                        {
                            businessException.AddMessage("条码{0}已经在库位{1}中，不能翻箱。", huStatus.HuId, huStatus.Location);
                        }
                        if (huStatus.Status == com.Daldezo.CodeMaster.HuStatus.InTransitInventory)
                        {
                            businessException.AddMessage("条码{0}为库位{1}至库位{2}的在途库存，不能翻箱。", huStatus.HuId, huStatus.LocationFrom, huStatus.LocationTo);
                        }
                    }
                    // Every later step reads the handling unit through CurrentHu and Location set
                    // here.
                    inventoryRePack.Location = huStatus.Location;
                    inventoryRePack.CurrentHu = huStatus;
                }
            }

            // These queries are deferred, so they run again each time they are enumerated below.
            var unPackDetails = inventoryRePackList.Where(i => i.Type == RePackType.UnPack);
            var packDetails = inventoryRePackList.Where(i => i.Type == RePackType.Pack);

            if (unPackDetails.Select(i => i.Location).Distinct().Count() > 1)
            {
                businessException.AddMessage("翻箱前条码的库位不一致。");
            }

            // Compares base quantities: two source handling units of Qty 5 and UnitQty 12 give
            // 120, so the targets must also total 120.
            if (unPackDetails.Sum(i => i.CurrentHu.Qty * i.CurrentHu.UnitQty) !=
            inventoryRePackList.Where(i => i.Type == RePackType.Pack).Sum(i => i.CurrentHu.Qty * i.CurrentHu.UnitQty))
            {
                businessException.AddMessage("翻箱前的条码数量和翻箱后的条码数量不一致。");
            }

            if (inventoryRePackList.Select(i => i.CurrentHu.Item).Distinct().Count() > 1)
            {
                businessException.AddMessage("不允许多个物料同时翻箱。");
            }

            // Only the source side is checked for a mix of consignment and non-consignment stock.
            if (inventoryRePackList.Where(i=>i.Type==RePackType.UnPack).Select(i => i.CurrentHu.IsConsignment).Distinct().Count() > 1)
            {
                businessException.AddMessage("翻箱前的条码存在寄售和非寄售。");
            }

            // When any source handling unit is consignment stock, its plan bills are merged before
            // posting.
            if (unPackDetails.Where(i => i.CurrentHu.IsConsignment).Count() > 0)
            {
                billMgr.MergePlanBill(unPackDetails.Select(i => i.CurrentHu).ToList());
            }

            // Throws one exception carrying every message collected above.
            if (businessException.HasMessage)
            {
                throw businessException;
            }
            #endregion

            // Resolves the single source location; First requires at least one UnPack entry.
            Location location = genericMgr.FindById<Location>(inventoryRePackList.Where(i => i.Type == RePackType.UnPack).Select(i => i.Location).First());
            IList<InventoryTransaction> inventoryTransactionList = new List<InventoryTransaction>();
            // Keeps the unpack results on their own list, so that the pack step can inherit their
            // consignment flag.
            IList<InventoryTransaction> unPackDetailInventoryTransactionList = new List<InventoryTransaction>();

            #region 减少原条码库存
            foreach (var inventoryRePack in unPackDetails)
            {
                inventoryRePack.CurrentLocation = location;
                InventoryIO inventoryIO = new InventoryIO();
                inventoryIO.Location = inventoryRePack.CurrentHu.Location;
                inventoryIO.Item = inventoryRePack.CurrentHu.Item;
                inventoryIO.HuId = inventoryRePack.CurrentHu.HuId;
                // A negative base quantity removes the whole handling unit from stock.
                inventoryIO.Qty = -inventoryRePack.CurrentHu.Qty * inventoryRePack.CurrentHu.UnitQty;
                inventoryIO.LotNo = inventoryRePack.CurrentHu.LotNo;
                inventoryIO.QualityType = inventoryRePack.CurrentHu.QualityType;
                // Only qualified stock counts as available to promise.
                inventoryIO.IsATP = inventoryRePack.CurrentHu.QualityType == QualityType.Qualified;
                inventoryIO.IsFreeze = inventoryRePack.CurrentHu.IsFreeze;
                inventoryIO.IsCreatePlanBill = false;
                inventoryIO.IsConsignment = inventoryRePack.CurrentHu.IsConsignment;
                inventoryIO.PlanBill = inventoryRePack.CurrentHu.PlanBill;
                inventoryIO.ActingBill = null;
                inventoryIO.TransactionType = TransactionType.UNPACK;
                inventoryIO.OccupyType = inventoryRePack.CurrentHu.OccupyType;
                inventoryIO.OccupyReferenceNo = inventoryRePack.CurrentHu.OccupyReferenceNo;
                inventoryIO.IsVoid = false;
                inventoryIO.EffectiveDate = effectiveDate;
                // RecordInventory may return several transactions for one handling unit; all of
                // them feed both lists and the location transactions.
                var inventoryTransactionResult = RecordInventory(inventoryIO);
                ((List<InventoryTransaction>)unPackDetailInventoryTransactionList).AddRange(inventoryTransactionResult);
                ((List<InventoryTransaction>)inventoryTransactionList).AddRange(inventoryTransactionResult);
                this.RecordLocationTransaction(inventoryRePack, effectiveDate, inventoryTransactionResult, true);
            }
            #endregion

            #region 增加目标条码库存
            foreach (var inventoryRePack in packDetails)
            {
                inventoryRePack.CurrentLocation = location;
                InventoryIO inventoryIO = new InventoryIO();
                // Target handling units are stocked in the source location, whatever location
                // their status showed.
                inventoryIO.Location = location.Code;
                inventoryIO.Item = inventoryRePack.CurrentHu.Item;
                inventoryIO.HuId = inventoryRePack.CurrentHu.HuId;
                inventoryIO.LotNo = inventoryRePack.CurrentHu.LotNo;
                inventoryIO.Qty = inventoryRePack.CurrentHu.Qty * inventoryRePack.CurrentHu.UnitQty;
                inventoryIO.QualityType = inventoryRePack.CurrentHu.QualityType;
                inventoryIO.IsATP = inventoryRePack.CurrentHu.QualityType == QualityType.Qualified;
                inventoryIO.IsFreeze = inventoryRePack.CurrentHu.IsFreeze;
                inventoryIO.IsCreatePlanBill = false;
                // Consignment status comes from the first unpack transaction; the earlier check
                // ensures all source handling units share it.
                inventoryIO.IsConsignment = unPackDetailInventoryTransactionList.Select(i => i.IsConsignment).First();
                // A consignment target takes the plan bill of the first source handling unit.
                inventoryIO.PlanBill = inventoryIO.IsConsignment ? unPackDetails.FirstOrDefault().CurrentHu.PlanBill : null;
                inventoryIO.ActingBill = null;
                inventoryIO.TransactionType = TransactionType.REPACK;
                inventoryIO.OccupyType = inventoryRePack.CurrentHu.OccupyType;
                inventoryIO.OccupyReferenceNo = inventoryRePack.CurrentHu.OccupyReferenceNo;
                inventoryIO.IsVoid = false;
                inventoryIO.EffectiveDate = effectiveDate;
                var inventoryTransactionResult = RecordInventory(inventoryIO);
                ((List<InventoryTransaction>)inventoryTransactionList).AddRange(inventoryTransactionResult);
                this.RecordLocationTransaction(inventoryRePack, effectiveDate, inventoryTransactionResult, false);
            }
            #endregion
            // Returns unpack transactions first, then pack transactions, in posting order.
            return inventoryTransactionList;
        }

        /// <summary>
        /// Repack overload: location and region come from CurrentLocation, and HuId and LotNo are
        /// recorded on both the issue and receipt sides.
        /// </summary>
        private void RecordLocationTransaction(InventoryRePack inventoryRePack, DateTime effectiveDate, IList<InventoryTransaction> inventoryTransactionList, bool isIssue)
        {
            DateTime now = DateTime.Now;
            foreach (var inventoryTransaction in inventoryTransactionList.GroupBy(trans => new { trans.IsConsignment, trans.PlanBill, trans.ActingBill })
                .Select(result => new { result.Key.IsConsignment, result.Key.PlanBill, result.Key.ActingBill,
                    Qty = result.Sum(trans => trans.Qty), PlanBillQty = result.Sum(trans => trans.PlanBillQty), ActingBillQty = result.Sum(trans => trans.ActingBillQty), InventoryTransactionList = result.ToList() }))
            {
                LocationTransaction lt = new LocationTransaction();

                lt.Item = inventoryRePack.CurrentHu.Item;
                lt.Uom = inventoryRePack.CurrentHu.Uom;
                lt.BaseUom = inventoryRePack.CurrentHu.BaseUom;
                // Same conversion as the unpack overload: base quantity divided by UnitQty.
                lt.Qty = inventoryTransaction.Qty / inventoryRePack.CurrentHu.UnitQty;
                lt.UnitQty = inventoryRePack.CurrentHu.UnitQty;

                lt.IsConsignment = inventoryTransaction.IsConsignment;
                if (inventoryTransaction.IsConsignment && inventoryTransaction.PlanBill.HasValue)
                {
                    lt.PlanBill = inventoryTransaction.PlanBill.Value;
                }
                lt.PlanBillQty = inventoryTransaction.PlanBillQty / inventoryRePack.CurrentHu.UnitQty;
                if (inventoryTransaction.ActingBill.HasValue)
                {
                    lt.ActingBill = inventoryTransaction.ActingBill.Value;
                }
                lt.ActingBillQty = inventoryTransaction.ActingBillQty / inventoryRePack.CurrentHu.UnitQty;

                lt.QualityType = inventoryRePack.CurrentHu.QualityType;
                lt.HuId = inventoryRePack.CurrentHu.HuId;
                lt.LotNo = inventoryRePack.CurrentHu.LotNo;
                lt.TransactionType = isIssue ? TransactionType.UNPACK : TransactionType.REPACK;
                lt.IOType = isIssue ? TransactionIOType.Out : TransactionIOType.In;

                lt.PartyFrom = inventoryRePack.CurrentLocation.Region;
                lt.PartyTo = inventoryRePack.CurrentLocation.Region;
                lt.LocationFrom = inventoryRePack.CurrentLocation.Code;
                lt.LocationTo = inventoryRePack.CurrentLocation.Code;
                lt.LocationIOReason = string.Empty;
                lt.EffectiveDate = effectiveDate;
                lt.CreateUserId = SecurityContextHolder.Get().Id;
                lt.CreateDate = now;

                #region GenerateId
                // Saved before the details are recorded, so they can reference this row.
                genericMgr.Create(lt);
                #endregion

                this.RecordLocationTransactionDetail(lt, inventoryTransaction.InventoryTransactionList);
            }
        }

        [Transaction(TransactionMode.Requires)]
        public void InventoryPick(IList<InventoryPick> inventoryPickList)
        {
            // Loads the lot details of the listed handling units; the list entries are used only
            // for their HuId.
            IList<LocationLotDetail> locationLotDetailList = this.GetHuLocationLotDetails(inventoryPickList.Select(i => i.HuId).ToList());
            foreach (LocationLotDetail locationLotDetail in locationLotDetailList)
            {
                locationLotDetail.IsPick = true;
                // The pick transaction is recorded before the bin is cleared, so the log keeps the
                // bin the handling unit was picked from.
                this.RecordPickTransaction(locationLotDetail);
                locationLotDetail.Bin = null;
                // Persists the picked flag and the cleared bin.
                this.genericMgr.Update(locationLotDetail);
            }
        }

        /// <summary>
        /// Records who picked which handling unit, lot, item, location and bin, and when.
        /// </summary>
        private void RecordPickTransaction(LocationLotDetail locationLotDetail)
        {
            User operateUser = SecurityContextHolder.Get();
            PickTransaction pt = new PickTransaction();
            pt.CreateDate = System.DateTime.Now;
            pt.CreateUserName = operateUser.FullName;
            pt.CreateUserId = operateUser.Id;
            pt.HuId = locationLotDetail.HuId;
            pt.LotNo = locationLotDetail.LotNo;
            pt.Bin = locationLotDetail.Bin;
            pt.Item = locationLotDetail.Item;
            pt.Location = locationLotDetail.Location;
            // InventoryPick sets IsPick before this call, so picks are logged as true.
            pt.IsPick = locationLotDetail.IsPick;
            genericMgr.Create(pt);
        }
        #endregion
    }
}
