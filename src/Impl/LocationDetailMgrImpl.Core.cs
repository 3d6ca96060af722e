/*
 * Builds and stores the records behind a stock movement: per-lot inventory transactions, new lots
 * and location transaction details. It also checks occupied stock and handles bill settlement.
 * CreateInventoryTransaction turns a lot and a quantity into a movement record, and SetBill copies
 * any settlement or void onto it. CreateNewLocationLotDetail books a remainder as a new lot and
 * adds its movement to the list the caller passes in. RecordLocationTransactionDetail then writes
 * one detail per movement under an already created summary record. The occupation checks add
 * messages to a shared BusinessException instead of throwing, so several failures can gather in
 * one exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.BIL;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.MD;

namespace com.Daldezo.Service.Impl
{
    public partial class LocationDetailMgrImpl : BaseMgr, ILocationDetailMgr
    {
        /// <summary>
        /// Stores each inventory transaction summed up in the location transaction, with the lot it
        /// changed.
        /// </summary>
        private void RecordLocationTransactionDetail(LocationTransaction locationTransaction, IList<InventoryTransaction> inventoryTransactionList)
        {
            // Writes one detail per movement. The header supplies type, direction, effective date
            // and creator, and the rest comes from the movement, so a header that groups several
            // lots gets one detail per lot.
            foreach (InventoryTransaction inventoryTransaction in inventoryTransactionList)
            {
                LocationTransactionDetail detail = new LocationTransactionDetail();
                // The header must already be stored so its Id is set; the
                // RecordLocationTransaction methods call genericMgr.Create on it before calling
                // here.
                detail.LocationTransaction = locationTransaction.Id;
                detail.TransactionType = locationTransaction.TransactionType;
                detail.IOType = locationTransaction.IOType;
                detail.LocationLotDetailId = inventoryTransaction.LocationLotDetailId;
                detail.Location = inventoryTransaction.Location;
                detail.Bin = inventoryTransaction.Bin;
                detail.Item = inventoryTransaction.Item;
                detail.HuId = inventoryTransaction.HuId;
                detail.LotNo = inventoryTransaction.LotNo;
                detail.Qty = inventoryTransaction.Qty;
                detail.IsConsignment = inventoryTransaction.IsConsignment;
                detail.PlanBill = inventoryTransaction.PlanBill;
                detail.PlanBillQty = inventoryTransaction.PlanBillQty;
                detail.ActingBill = inventoryTransaction.ActingBill;
                detail.ActingBillQty = inventoryTransaction.ActingBillQty;
                detail.BillTransactionId = inventoryTransaction.BillTransactionId;
                detail.QualityType = inventoryTransaction.QualityType;
                detail.IsATP = inventoryTransaction.IsATP;
                detail.IsFreeze = inventoryTransaction.IsFreeze;
                detail.OccupyType = inventoryTransaction.OccupyType;
                detail.OccupyReferenceNo = inventoryTransaction.OccupyReferenceNo;
                detail.EffectiveDate = locationTransaction.EffectiveDate;
                detail.CreateUserId = locationTransaction.CreateUserId;
                detail.CreateDate = locationTransaction.CreateDate;
                genericMgr.Create(detail);
            }
        }

        /// <summary>
        /// The movement of qty on the lot, with the lot's attributes and the bill it settled or voided.
        /// </summary>
        private InventoryTransaction CreateInventoryTransaction(LocationLotDetail locationLotDetail, decimal qty, bool isCreatePlanBill, SettleBillTransaction billTransaction)
        {
            InventoryTransaction inventoryTransaction = new InventoryTransaction();
            inventoryTransaction.LocationLotDetailId = locationLotDetail.Id;
            inventoryTransaction.Location = locationLotDetail.Location;
            inventoryTransaction.Bin = locationLotDetail.Bin;
            inventoryTransaction.Item = locationLotDetail.Item;
            inventoryTransaction.HuId = locationLotDetail.HuId;
            inventoryTransaction.LotNo = locationLotDetail.LotNo;
            inventoryTransaction.Qty = qty;
            inventoryTransaction.IsConsignment = locationLotDetail.IsConsignment;
            inventoryTransaction.IsCreatePlanBill = isCreatePlanBill;
            inventoryTransaction.PlanBill = locationLotDetail.PlanBill;
            // PlanBillQty equals the moved quantity only on consignment lots. For example, a
            // consignment lot moving -5 gives PlanBillQty -5, while own stock gives 0.
            inventoryTransaction.PlanBillQty = locationLotDetail.IsConsignment ? qty : 0;
            inventoryTransaction.QualityType = locationLotDetail.QualityType;
            inventoryTransaction.IsATP = locationLotDetail.IsATP;
            inventoryTransaction.IsFreeze = locationLotDetail.IsFreeze;
            inventoryTransaction.OccupyType = locationLotDetail.OccupyType;
            inventoryTransaction.OccupyReferenceNo = locationLotDetail.OccupyReferenceNo;
            // When billTransaction is null, the acting bill fields keep their defaults.
            SetBill(inventoryTransaction, billTransaction);
            return inventoryTransaction;
        }

        /// <summary>
        /// An inbound movement of qty that fills the negative lot backflushedLot: the movement's
        /// attributes, in that lot.
        /// </summary>
        private InventoryTransaction CreateInventoryTransaction(InventoryIO inventoryIO, decimal qty, LocationLotDetail backflushedLot, SettleBillTransaction billTransaction)
        {
            InventoryTransaction inventoryTransaction = new InventoryTransaction();
            // Id, location, bin and handling unit come from the negative lot being filled, because
            // that is the row that changes. Item, lot number, quality, occupation and plan bill
            // come from the incoming movement.
            inventoryTransaction.LocationLotDetailId = backflushedLot.Id;
            inventoryTransaction.Location = backflushedLot.Location;
            inventoryTransaction.Bin = backflushedLot.Bin;
            inventoryTransaction.Item = inventoryIO.Item;
            inventoryTransaction.HuId = backflushedLot.HuId;
            inventoryTransaction.LotNo = inventoryIO.LotNo;
            inventoryTransaction.Qty = qty;
            inventoryTransaction.IsConsignment = inventoryIO.IsConsignment;
            inventoryTransaction.IsCreatePlanBill = inventoryIO.IsCreatePlanBill;
            inventoryTransaction.PlanBill = inventoryIO.PlanBill;
            inventoryTransaction.PlanBillQty = inventoryIO.IsConsignment ? qty : 0;
            inventoryTransaction.QualityType = inventoryIO.QualityType;
            inventoryTransaction.IsATP = inventoryIO.IsATP;
            inventoryTransaction.IsFreeze = inventoryIO.IsFreeze;
            inventoryTransaction.OccupyType = inventoryIO.OccupyType;
            inventoryTransaction.OccupyReferenceNo = inventoryIO.OccupyReferenceNo;
            SetBill(inventoryTransaction, billTransaction);
            return inventoryTransaction;
        }

        private static void SetBill(InventoryTransaction inventoryTransaction, SettleBillTransaction billTransaction)
        {
            // Null means nothing was settled or voided, and the movement is left without acting
            // bill data.
            if (billTransaction != null)
            {
                inventoryTransaction.ActingBill = billTransaction.ActingBill;
                // ActingBillQty takes the bill transaction's BillQty as given, not the movement's
                // quantity.
                inventoryTransaction.ActingBillQty = billTransaction.BillQty;
                inventoryTransaction.BillTransactionId = billTransaction.Id;
            }
        }

        /// <summary>
        /// Books what is left of the movement as a lot of its own. A negative remainder is negative
        /// stock, which only a location that allows it takes.
        /// </summary>
        private void CreateNewLocationLotDetail(InventoryIO inventoryIO, IList<InventoryTransaction> inventoryTransactionList)
        {
            // The location is loaded only for a negative remainder. A missing location throws in
            // TryLoadLocation. A location without AllowNegative rejects the movement with a
            // message naming the item and location.
            if (inventoryIO.Qty < 0 && !TryLoadLocation(inventoryIO).AllowNegative)
            {
                throw new BusinessException("物料{0}在库位{1}中的库存不足。", inventoryIO.Item, inventoryIO.Location);
            }
            LocationLotDetail locationLotDetail = new LocationLotDetail();
            locationLotDetail.Location = inventoryIO.Location;
            locationLotDetail.Item = inventoryIO.Item;
            locationLotDetail.HuId = inventoryIO.HuId;
            locationLotDetail.LotNo = inventoryIO.LotNo;
            locationLotDetail.ManufactureParty = inventoryIO.ManufactureParty;
            locationLotDetail.Qty = inventoryIO.Qty;
            locationLotDetail.QualityType = inventoryIO.QualityType;
            locationLotDetail.IsATP = inventoryIO.IsATP;
            locationLotDetail.IsFreeze = inventoryIO.IsFreeze;
            locationLotDetail.IsConsignment = inventoryIO.IsConsignment;
            // Only consignment lots keep a plan bill; own stock gets null even if the movement
            // names one.
            locationLotDetail.PlanBill = inventoryIO.IsConsignment ? inventoryIO.PlanBill : null;
            locationLotDetail.OccupyType = inventoryIO.OccupyType;
            locationLotDetail.OccupyReferenceNo = inventoryIO.OccupyReferenceNo;
            // The lot is created first so its Id is set before the movement copies it.
            genericMgr.Create(locationLotDetail);
            // The movement carries the whole remainder. If this is the void of a settled receipt,
            // VoidBill cancels that settlement here and the result is attached to the movement.
            inventoryTransactionList.Add(CreateInventoryTransaction(locationLotDetail, inventoryIO.Qty, inventoryIO.IsCreatePlanBill, VoidBill(inventoryIO)));
        }

        /// <summary>
        /// A movement that takes no occupation must not touch occupied stock.
        /// </summary>
        private void CheckLocationLotDetailOccupied(LocationLotDetail locationLotDetail, BusinessException businessException)
        {
            // Any occupation at all, by whatever order, fails the check. The message names the
            // handling unit and the occupying reference number and is collected rather than
            // thrown.
            if (locationLotDetail.OccupyType != OccupyType.None)
            {
                businessException.AddMessage("条码{0}已经被单据{1}占用，不能出库。", locationLotDetail.HuId, locationLotDetail.OccupyReferenceNo);
            }
        }

        /// <summary>
        /// The four wrappers differ only in the occupy type they require and the order name shown
        /// in the message.
        /// </summary>
        private void CheckLocationLotDetailOccupiedByInspectOrder(LocationLotDetail locationLotDetail, string occupyReferenceNo, BusinessException businessException)
        {
            CheckLocationLotDetailOccupiedBy(locationLotDetail, OccupyType.Inspect, "检验单", occupyReferenceNo, businessException);
        }

        private void CheckLocationLotDetailOccupiedByPickList(LocationLotDetail locationLotDetail, string occupyReferenceNo, BusinessException businessException)
        {
            CheckLocationLotDetailOccupiedBy(locationLotDetail, OccupyType.PickList, "拣货单", occupyReferenceNo, businessException);
        }

        private void CheckLocationLotDetailOccupiedBySequenceOrder(LocationLotDetail locationLotDetail, string occupyReferenceNo, BusinessException businessException)
        {
            CheckLocationLotDetailOccupiedBy(locationLotDetail, OccupyType.Sequence, "排序单", occupyReferenceNo, businessException);
        }

        private void CheckLocationLotDetailOccupiedByMiscOrder(LocationLotDetail locationLotDetail, string occupyReferenceNo, BusinessException businessException)
        {
            CheckLocationLotDetailOccupiedBy(locationLotDetail, OccupyType.Mis, "计划外出入库单", occupyReferenceNo, businessException);
        }

        /// <summary>
        /// A movement made for an order may take only stock occupied by that order.
        /// </summary>
        private void CheckLocationLotDetailOccupiedBy(LocationLotDetail locationLotDetail, OccupyType occupyType, string orderName, string occupyReferenceNo, BusinessException businessException)
        {
            // Both type and reference must match. For example, stock occupied by pick list A fails
            // a movement made for pick list B, and so does stock occupied by an inspection.
            if (locationLotDetail.OccupyType != occupyType || locationLotDetail.OccupyReferenceNo != occupyReferenceNo)
            {
                businessException.AddMessage("条码{0}没有被{1}{2}占用，不能出库。", locationLotDetail.HuId, orderName, occupyReferenceNo);
            }
        }

        /// <summary>
        /// The void of a movement that was settled (it names the acting bill) cancels that
        /// settlement; any other movement has nothing to void and gives null.
        /// </summary>
        private SettleBillTransaction VoidBill(InventoryIO inventoryIO)
        {
            // Both conditions are needed. A void without an acting bill, or a settled movement
            // that is not a void, gives null.
            if (inventoryIO.IsVoid && inventoryIO.ActingBill.HasValue)
            {
                return billMgr.VoidSettleBill(inventoryIO.ActingBill.Value, inventoryIO.EffectiveDate);
            }
            return null;
        }

        private PlanBill TryLoadPlanBill(InventoryIO inventoryIO)
        {
            // Gives null when the movement names no plan bill.
            return inventoryIO.PlanBill.HasValue ? genericMgr.FindById<PlanBill>(inventoryIO.PlanBill.Value) : null;
        }

        private Location TryLoadLocation(InventoryIO inventoryIO)
        {
            // Throws instead of returning null, so callers can read AllowNegative and other fields
            // directly.
            Location location = genericMgr.FindById<Location>(inventoryIO.Location);
            if (location == null)
            {
                throw new BusinessException("库位{0}不存在。", inventoryIO.Location);
            }
            return location;
        }

        private IList<Location> BatchLoadLocations(IList<string> locationCodeList)
        {
            // Duplicate codes are removed before the query.
            return genericMgr.FindAllIn<Location>("from Location where Code in (?", locationCodeList.Distinct());
        }

        /// <summary>
        /// A handling unit has one owner. When the stock issued for it mixes own stock and
        /// consignment, or several plan bills, the consignment part is settled and becomes own stock.
        /// </summary>
        private void TryManualSettleBill(IList<InventoryTransaction> inventoryTransactionList, DateTime effectiveDate)
        {
            // Counts distinct pairs of consignment flag and plan bill. For example, own stock plus
            // one consignment plan bill gives 2 pairs and triggers settlement, while all lots from
            // one plan bill give 1 pair and nothing changes.
            if (inventoryTransactionList.Select(trans => new { trans.IsConsignment, trans.PlanBill }).Distinct().Count() > 1)
            {
                // Own stock, and consignment with no plan bill, are left untouched.
                foreach (InventoryTransaction inventoryTransaction in inventoryTransactionList.Where(trans => trans.IsConsignment && trans.PlanBill.HasValue))
                {
                    PlanBill planBill = genericMgr.FindById<PlanBill>(inventoryTransaction.PlanBill.Value);
                    // Issued quantities are negative and in base units, so negating and dividing
                    // by UnitQty gives a positive quantity in the plan bill's unit. For example,
                    // -12 with UnitQty 6 gives 2.
                    planBill.CurrentActingQty = -inventoryTransaction.Qty / planBill.UnitQty;
                    planBill.CurrentLocation = inventoryTransaction.Location;
                    planBill.CurrentHuId = inventoryTransaction.HuId;
                    // The settlement is attached first so the movement records its acting bill.
                    // Only then is the flag cleared, so the movement counts as own stock.
                    SetBill(inventoryTransaction, billMgr.SettleBill(planBill, effectiveDate));
                    inventoryTransaction.IsConsignment = false;
                }
            }
        }
    }
}
