/*
 * Books receipts into stock and releases inspection stock once it has been judged. InventoryIn
 * turns each receipt input into an InventoryIO and passes it to RecordInventory, which returns the
 * per-lot movements. It then writes summary location transactions, with details from the Core
 * part. InspectJudge issues the judged quantity from inspection-occupied stock; for every movement
 * that issue returns, it receives the same quantity back under the judged quality type with the
 * occupation cleared. Quantities go to RecordInventory in base units, and the summaries divide
 * back by UnitQty. Both public methods run under TransactionMode.Requires, joining or starting a
 * transaction, so the issues, receipts and records commit together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Services.Transaction;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.INP;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.ORD;

namespace com.Daldezo.Service.Impl
{
    public partial class LocationDetailMgrImpl : BaseMgr, ILocationDetailMgr
    {
        private IGenericMgr ehv;
        private IBillMgr ehw;
        private ISystemMgr ehx;
        private IFinanceCalendarMgr ehy;
        private IHuMgr ehz;
        private IItemMgr eia;
        private com.Daldezo.Persistence.ISqlDao eib;

        #region 入库
        /// <summary>
        /// Books one receipt line into ReceiptDetail.LocationTo, each input as its own movement of
        /// ReceiveQty × UnitQty base units, with summary records. A receipt that brings no stock
        /// into our location (see GetTransactionType) books nothing and gives an empty list.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InventoryIn(ReceiptDetail receiptDetail, DateTime effectiveDate)
        {
            List<InventoryTransaction> inventoryTransactionList = new List<InventoryTransaction>();
            // A null type skips the loop entirely, so no stock moves and an empty list is
            // returned.
            TransactionType? transType = GetTransactionType(receiptDetail);
            if (transType != null)
            {
                foreach (ReceiptDetailInput receiptDetailInput in receiptDetail.ReceiptDetailInputs)
                {
                    InventoryIO inventoryIO = new InventoryIO();
                    inventoryIO.Location = receiptDetail.LocationTo;
                    inventoryIO.Item = receiptDetail.Item;
                    inventoryIO.HuId = receiptDetailInput.HuId;
                    // Converts to base units. For example, ReceiveQty 3 in a unit with UnitQty 12
                    // gives 36.
                    inventoryIO.Qty = receiptDetailInput.ReceiveQty * receiptDetail.UnitQty;
                    inventoryIO.LotNo = receiptDetailInput.LotNo;
                    inventoryIO.QualityType = receiptDetail.QualityType;
                    // Only Qualified receipts are available to promise; Inspect or Reject stock is
                    // not.
                    inventoryIO.IsATP = receiptDetail.QualityType == QualityType.Qualified;
                    inventoryIO.IsFreeze = false;
                    inventoryIO.IsCreatePlanBill = receiptDetailInput.IsCreatePlanBill;
                    inventoryIO.IsConsignment = receiptDetailInput.IsConsignment;
                    inventoryIO.PlanBill = receiptDetailInput.PlanBill;
                    inventoryIO.ActingBill = receiptDetailInput.ActingBill;
                    inventoryIO.TransactionType = transType.Value;
                    inventoryIO.OccupyType = receiptDetailInput.OccupyType;
                    inventoryIO.OccupyReferenceNo = receiptDetailInput.OccupyReferenceNo;
                    // The void flag is also checked in VoidBill, where a void that names an acting
                    // bill cancels that settlement.
                    inventoryIO.IsVoid = receiptDetail.IsVoid;
                    inventoryIO.EffectiveDate = effectiveDate;
                    inventoryIO.ManufactureParty = receiptDetailInput.ManufactureParty;
                    // Summaries are written per input right after booking, so each one carries
                    // that input's handling unit, lot number and sequence number.
                    IList<InventoryTransaction> trans = RecordInventory(inventoryIO);

                    // Runs after RecordInventory, which supplies the movements that get grouped.
                    RecordLocationTransaction(receiptDetail, receiptDetailInput, effectiveDate, transType.Value, trans);
                    inventoryTransactionList.AddRange(trans);
                }
            }
            return inventoryTransactionList;
        }

        /// <summary>
        /// Maps order kind, sub type and void flag to the receipt type. Null means no stock comes
        /// into our location: returns to the supplier, deliveries to the customer, production
        /// returns. An unknown order kind throws.
        /// </summary>
        private TransactionType? GetTransactionType(ReceiptDetail receiptDetail)
        {
            // A return is recognised only by the sub type; the order type then decides whether a
            // return comes into our location at all.
            bool isReturn = receiptDetail.OrderSubType == OrderSubType.Return;
            TransactionType[] types;
            switch (receiptDetail.OrderType)
            {
                case OrderType.Procurement:
                case OrderType.CustomerGoods:
                    // Procurement and CustomerGoods share the PO types. Their returns leave our
                    // stock, so they give null.
                    types = isReturn ? null : new[] { TransactionType.RCT_PO, TransactionType.RCT_PO_VOID };
                    break;
                case OrderType.ScheduleLine:
                    types = isReturn ? null : new[] { TransactionType.RCT_SL, TransactionType.RCT_SL_VOID };
                    break;
                case OrderType.Distribution:
                    // A distribution receives stock only when the customer returns it; a normal
                    // distribution receipt gives null.
                    types = isReturn ? new[] { TransactionType.RCT_SO_RTN, TransactionType.RCT_SO_RTN_VOID } : null;
                    break;
                case OrderType.Transfer:
                    types = isReturn ? new[] { TransactionType.RCT_TR_RTN, TransactionType.RCT_TR_RTN_VOID } : new[] { TransactionType.RCT_TR, TransactionType.RCT_TR_VOID };
                    break;
                case OrderType.SubContractTransfer:
                    types = isReturn ? new[] { TransactionType.RCT_STR_RTN, TransactionType.RCT_STR_RTN_VOID } : new[] { TransactionType.RCT_STR, TransactionType.RCT_STR_VOID };
                    break;
                case OrderType.Production:
                    types = isReturn ? null : new[] { TransactionType.RCT_WO, TransactionType.RCT_WO_VOID };
                    break;
                case OrderType.SubContract:
                    types = isReturn ? null : new[] { TransactionType.RCT_SWO, TransactionType.RCT_SWO_VOID };
                    break;
                default:
                    throw new TechnicalException("Wrong order type of receiptDetail:[" + receiptDetail.OrderType + "]");
            }
            if (types == null)
            {
                return null;
            }
            // Index 0 is the normal type and index 1 is its void. For example, a void transfer
            // return gives RCT_TR_RTN_VOID.
            return receiptDetail.IsVoid ? types[1] : types[0];
        }

        /// <summary>
        /// Writes one summary record per group of consignment flag, plan bill and acting bill, in
        /// the receipt's unit.
        /// </summary>
        private void RecordLocationTransaction(ReceiptDetail receiptDetail, ReceiptDetailInput receiptDetailInput,
            DateTime effectiveDate, TransactionType transType, IList<InventoryTransaction> inventoryTransactionList)
        {
            // One timestamp is shared by every summary written for this input.
            DateTime createDate = DateTime.Now;
            // For example, movements from two consignment plan bills plus own stock give three
            // summary records, each with its own details.
            foreach (var locationTransaction in inventoryTransactionList.GroupBy(trans => new { trans.IsConsignment, trans.PlanBill, trans.ActingBill }))
            {
                LocationTransaction locTrans = new LocationTransaction();
                locTrans.OrderNo = receiptDetail.OrderNo;
                locTrans.OrderType = receiptDetail.OrderType;
                locTrans.OrderSubType = receiptDetail.OrderSubType;
                locTrans.OrderDetailSequence = receiptDetail.OrderDetailSequence;
                locTrans.OrderDetailId = receiptDetail.OrderDetailId;
                locTrans.IpNo = receiptDetail.IpNo;
                locTrans.IpDetailId = receiptDetail.IpDetailId;
                locTrans.IpDetailSequence = receiptDetail.IpDetailSequence;
                locTrans.ReceiptNo = receiptDetail.ReceiptNo;
                locTrans.ReceiptDetailId = receiptDetail.Id;
                locTrans.ReceiptDetailSequence = receiptDetail.Sequence;
                locTrans.SequenceNo = receiptDetailInput.SequenceNo;
                locTrans.Item = receiptDetail.Item;
                locTrans.Uom = receiptDetail.Uom;
                locTrans.BaseUom = receiptDetail.BaseUom;
                // Converts back to the receipt unit. For example, 36 base units with UnitQty 12
                // gives 3.
                locTrans.Qty = locationTransaction.Sum(trans => trans.Qty) / receiptDetail.UnitQty;
                locTrans.UnitQty = receiptDetail.UnitQty;
                locTrans.IsConsignment = locationTransaction.Key.IsConsignment;
                // The plan bill is written only for consignment groups, even though
                // non-consignment movements are still grouped by their plan bill value.
                if (locationTransaction.Key.IsConsignment && locationTransaction.Key.PlanBill != null)
                {
                    locTrans.PlanBill = locationTransaction.Key.PlanBill.Value;
                }
                locTrans.PlanBillQty = locationTransaction.Sum(trans => trans.PlanBillQty) / receiptDetail.UnitQty;
                if (locationTransaction.Key.ActingBill != null)
                {
                    locTrans.ActingBill = locationTransaction.Key.ActingBill.Value;
                }
                locTrans.ActingBillQty = locationTransaction.Sum(trans => trans.ActingBillQty) / receiptDetail.UnitQty;
                locTrans.QualityType = receiptDetail.QualityType;
                locTrans.HuId = receiptDetailInput.HuId;
                locTrans.LotNo = receiptDetailInput.LotNo;
                locTrans.TransactionType = transType;
                locTrans.IOType = TransactionIOType.In;
                locTrans.PartyFrom = receiptDetail.CurrentPartyFrom;
                locTrans.PartyTo = receiptDetail.CurrentPartyTo;
                locTrans.LocationFrom = receiptDetail.LocationFrom;
                locTrans.LocationTo = receiptDetail.LocationTo;
                locTrans.LocationIOReason = string.Empty;
                locTrans.EffectiveDate = effectiveDate;
                locTrans.CreateUserId = SecurityContextHolder.Get().Id;
                locTrans.CreateDate = createDate;
                genericMgr.Create(locTrans);

                // Runs after Create, so the detail rows can reference the header's Id.
                RecordLocationTransactionDetail(locTrans, locationTransaction.ToList());
            }
        }
        #endregion

        #region InspectJudge
        /// <summary>
        /// Releases judged inspection stock: for each result, JudgeQty of its detail is issued from
        /// the Inspect stock occupied by the inspect number (at the detail's current location, else
        /// where it was inspected) and received back as Qualified or Reject, no longer occupied.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InspectJudge(InspectMaster inspectMaster, IList<InspectResult> inspectResultList, DateTime effectiveDate)
        {
            List<InventoryTransaction> inventoryTransactionList = new List<InventoryTransaction>();
            foreach (InspectResult inspectResult in inspectResultList)
            {
                // Single throws if the result's detail is missing from the master or appears more
                // than once.
                InspectDetail inspectDetail = inspectMaster.InspectDetails.Single(det => det.Id == inspectResult.InspectDetailId);
                // A blank or whitespace-only current location falls back to the location the stock
                // was inspected at.
                string location = string.IsNullOrWhiteSpace(inspectDetail.CurrentLocation) ? inspectDetail.LocationFrom : inspectDetail.CurrentLocation;
                bool isQualified = inspectResult.JudgeResult == JudgeResult.Qualified;
                TransactionType transactionType = isQualified ? TransactionType.INP_QUALIFY : TransactionType.INP_REJECT;

                InventoryIO inventoryIO = new InventoryIO();
                inventoryIO.Location = location;
                inventoryIO.Item = inspectDetail.Item;
                inventoryIO.HuId = inspectDetail.HuId;
                // A negative quantity means an issue. For example, JudgeQty 2 with UnitQty 10
                // gives -20.
                inventoryIO.Qty = -inspectResult.JudgeQty * inspectDetail.UnitQty;
                inventoryIO.LotNo = inspectDetail.LotNo;
                inventoryIO.QualityType = QualityType.Inspect;
                inventoryIO.IsATP = inspectMaster.IsATP;
                inventoryIO.IsFreeze = false;
                inventoryIO.IsCreatePlanBill = false;
                inventoryIO.IsConsignment = inspectDetail.IsConsignment;
                inventoryIO.PlanBill = inspectDetail.PlanBill;
                inventoryIO.ActingBill = null;
                inventoryIO.TransactionType = transactionType;
                // Occupy type and reference describe the stock being issued: Inspect stock held by
                // this inspect number.
                inventoryIO.OccupyType = OccupyType.Inspect;
                inventoryIO.OccupyReferenceNo = inspectMaster.InspectNo;
                inventoryIO.IsVoid = false;
                inventoryIO.EffectiveDate = effectiveDate;
                // Whatever split RecordInventory makes across lots, each issued movement is
                // received back below.
                IList<InventoryTransaction> inventoryTransactionOut = RecordInventory(inventoryIO);
                RecordLocationTransaction(inspectDetail, inspectMaster, location, effectiveDate, inventoryTransactionOut, transactionType, QualityType.Inspect, TransactionIOType.Out);
                inventoryTransactionList.AddRange(inventoryTransactionOut);

                // There is one receipt per issued movement, so each keeps its consignment flag and
                // plan bill. For example, an issue split into -15 consignment and -5 own stock
                // gives receipts of +15 and +5.
                foreach (InventoryTransaction inventoryTransaction in inventoryTransactionOut)
                {
                    InventoryIO inventoryInIO = new InventoryIO();
                    inventoryInIO.Location = location;
                    inventoryInIO.Item = inspectDetail.Item;
                    inventoryInIO.HuId = inspectDetail.HuId;
                    // Negates the issued quantity, so the same base quantity comes back in.
                    inventoryInIO.Qty = -inventoryTransaction.Qty;
                    inventoryInIO.LotNo = inspectDetail.LotNo;
                    inventoryInIO.QualityType = isQualified ? QualityType.Qualified : QualityType.Reject;
                    // Availability follows the judgement alone, whatever inspectMaster.IsATP was.
                    inventoryInIO.IsATP = isQualified;
                    inventoryInIO.IsFreeze = false;
                    inventoryInIO.IsCreatePlanBill = false;
                    inventoryInIO.IsConsignment = inventoryTransaction.IsConsignment;
                    inventoryInIO.PlanBill = inventoryTransaction.PlanBill;
                    inventoryInIO.ActingBill = null;
                    inventoryInIO.TransactionType = transactionType;
                    // The released stock is no longer occupied, so other movements can take it.
                    inventoryInIO.OccupyType = OccupyType.None;
                    inventoryInIO.OccupyReferenceNo = null;
                    inventoryInIO.IsVoid = false;
                    inventoryInIO.EffectiveDate = effectiveDate;
                    IList<InventoryTransaction> inventoryTransactionIn = RecordInventory(inventoryInIO);
                    // Issue and receipt are summarized separately under the same transaction type;
                    // they differ in IO type and quality type.
                    RecordLocationTransaction(inspectDetail, inspectMaster, location, effectiveDate, inventoryTransactionIn, transactionType, inventoryInIO.QualityType, TransactionIOType.In);
                    inventoryTransactionList.AddRange(inventoryTransactionIn);
                }
            }
            return inventoryTransactionList;
        }

        /// <summary>
        /// Writes the judge's location transactions, one per group of consignment flag, plan bill
        /// and acting bill, in the detail's unit.
        /// </summary>
        private void RecordLocationTransaction(InspectDetail inspectDetail, InspectMaster inspectMaster, string location, DateTime effectiveDate,
            IList<InventoryTransaction> inventoryTransactionList, TransactionType transactionType, QualityType qualityType, TransactionIOType ioType)
        {
            // One timestamp is shared by every summary in this call.
            DateTime now = DateTime.Now;
            foreach (var invIO in inventoryTransactionList.GroupBy(trans => new { trans.IsConsignment, trans.PlanBill, trans.ActingBill }))
            {
                LocationTransaction locTrans = new LocationTransaction();
                locTrans.OrderNo = inspectDetail.InspectNo;
                locTrans.OrderDetailSequence = inspectDetail.Sequence;
                locTrans.OrderDetailId = inspectDetail.Id;
                locTrans.Item = inspectDetail.Item;
                locTrans.Uom = inspectDetail.Uom;
                locTrans.BaseUom = inspectDetail.BaseUom;
                locTrans.Qty = invIO.Sum(trans => trans.Qty) / inspectDetail.UnitQty;
                locTrans.UnitQty = inspectDetail.UnitQty;
                locTrans.IsConsignment = invIO.Key.IsConsignment;
                if (invIO.Key.IsConsignment && invIO.Key.PlanBill != null)
                {
                    locTrans.PlanBill = invIO.Key.PlanBill.Value;
                }
                locTrans.PlanBillQty = invIO.Sum(trans => trans.PlanBillQty) / inspectDetail.UnitQty;
                if (invIO.Key.ActingBill != null)
                {
                    locTrans.ActingBill = invIO.Key.ActingBill.Value;
                }
                locTrans.ActingBillQty = invIO.Sum(trans => trans.ActingBillQty) / inspectDetail.UnitQty;
                locTrans.QualityType = qualityType;
                locTrans.HuId = inspectDetail.HuId;
                locTrans.LotNo = inspectDetail.LotNo;
                locTrans.TransactionType = transactionType;
                locTrans.IOType = ioType;
                // Party and location are the same on both sides, because the judgement changes
                // quality in place without moving the stock.
                locTrans.PartyFrom = inspectMaster.Region;
                locTrans.PartyTo = inspectMaster.Region;
                locTrans.LocationFrom = location;
                locTrans.LocationTo = location;
                locTrans.LocationIOReason = string.Empty;
                locTrans.EffectiveDate = effectiveDate;
                locTrans.CreateUserId = SecurityContextHolder.Get().Id;
                locTrans.CreateDate = now;
                genericMgr.Create(locTrans);
                RecordLocationTransactionDetail(locTrans, invIO.ToList());
            }
        }
        #endregion
    }
}
