/*
 * Moves stock for backflushing product-line materials, for cancelling such backflushes, and for
 * putting qualified stock under inspection, and writes the matching location transaction records.
 * BackflushProductMaterial chooses a path for each input from the BOM detail's backflush method.
 * It either draws from the line's stock details, adds a virtual consumption through
 * RecordInventory for any shortfall, or only stores a plan record. Each resulting list of
 * inventory transactions goes to a RecordLocationTransaction overload. That overload groups the
 * list into LocationTransaction headers and passes each group to RecordLocationTransactionDetail.
 * Quantities are kept in base units (order quantity times UnitQty) and divided back by UnitQty
 * when headers are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Services.Transaction;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.INP;
using com.Daldezo.Entity.BIL;

namespace com.Daldezo.Service.Impl
{
    public partial class LocationDetailMgrImpl : BaseMgr, ILocationDetailMgr
    {
        #region public method

        #region BackflushProductMaterial

        /// <summary>
        /// Walks the inputs in order and returns every inventory transaction produced across them;
        /// Flow inputs add none. For each input that draws stock, the same list is written to
        /// location transactions and also stored on the input's InventoryTransactionList, so
        /// callers can read per-input results after the call.
        /// </summary>
        public IList<InventoryTransaction> BackflushProductMaterial(IList<BackflushInput> backflushInputList, DateTime effectiveDate)
        {
            List<InventoryTransaction> inventoryTransactionMasterList = new List<InventoryTransaction>();
            foreach (BackflushInput backflushInput in backflushInputList)
            {
                // Inputs without a BOM detail take the else branch at the end, which behaves like
                // the MES path.
                if (backflushInput.OrderBomDetail != null)
                {
                    // MES: only stock already on the product line is drawn, with no virtual
                    // consumption for any shortfall.
                    if (backflushInput.OrderBomDetail.BackFlushMethod == BackFlushMethod.MES)
                    {
                        IList<InventoryTransaction> inventoryTransactionList =
                            this.BackflushProductLineLocationDetail(backflushInput, effectiveDate);
                        inventoryTransactionMasterList.AddRange(inventoryTransactionList);
                        // Written with isVoid false, so the type comes from the order type,
                        // subtype and whether the stock sat on the current product line.
                        this.RecordLocationTransaction(backflushInput, effectiveDate, inventoryTransactionList, false);
                        backflushInput.InventoryTransactionList = inventoryTransactionList;
                    }
                    else if (backflushInput.OrderBomDetail.BackFlushMethod == BackFlushMethod.BackFlush)
                    {
                        //生产线上料,虚拟消耗
                        IList<InventoryTransaction> inventoryTransactionList =
                            this.BackflushProductLineLocationDetail(backflushInput, effectiveDate);
                        // This sums the quantities of the transactions just taken from line stock,
                        // which are negative. The virtual quantity below is the required base
                        // quantity less what the line stock gave.
                        decimal backflushQty = inventoryTransactionList.Sum(trans => trans.Qty);//真实上料数量
                        // Required base quantity is Qty times UnitQty. For example, 10 reported
                        // with UnitQty 2 requires 20 in base units; with 15 taken from the line
                        // (a sum of -15), 5 is consumed virtually.
                        decimal virtualBackflushQty = backflushInput.Qty * backflushInput.UnitQty +
                            backflushQty;//虚拟消耗数量
                        // Zero means the line stock covered the whole requirement, so no virtual
                        // record is made. When the requirement is zero or negative,
                        // BackflushProductLineLocationDetail draws nothing and the whole
                        // requirement ends up here unchanged.
                        if (virtualBackflushQty != 0)
                        {
                            InventoryIO inventoryIO = new InventoryIO();
                            inventoryIO.Location = backflushInput.OrderBomDetail.Location;
                            inventoryIO.Item = backflushInput.Item;
                            inventoryIO.HuId = backflushInput.HuId;
                            inventoryIO.LotNo = backflushInput.LotNo;
                            inventoryIO.QualityType = QualityType.Qualified;
                            inventoryIO.IsATP = true;
                            inventoryIO.IsFreeze = false;
                            // A return puts material back, so the sign is the reverse of a normal
                            // issue and the virtual quantity stays positive. Only Production and
                            // SubContractIssue orders get a transaction type here; for any other
                            // order type it keeps its default.
                            if (backflushInput.OrderSubType == OrderSubType.Return)
                            {
                                inventoryIO.Qty = virtualBackflushQty;
                                if (backflushInput.OrderType == OrderType.Production)
                                {
                                    inventoryIO.TransactionType = TransactionType.VI_ProdBackflushR;
                                }
                                else if (backflushInput.OrderType == OrderType.SubContractIssue)
                                {
                                    inventoryIO.TransactionType = TransactionType.VI_SCISS;
                                }
                            }
                            else
                            {
                                // Normal issue: the shortfall leaves stock at the BOM detail's
                                // location as a negative quantity, e.g. a virtual quantity of 5
                                // becomes -5.
                                inventoryIO.Qty = -virtualBackflushQty;
                                if (backflushInput.OrderType == OrderType.Production)
                                {
                                    inventoryIO.TransactionType = TransactionType.ISS_WO;
                                }
                                else if (backflushInput.OrderType == OrderType.SubContractIssue)
                                {
                                    inventoryIO.TransactionType = TransactionType.ISS_SCRTN;
                                }
                            }
                            inventoryIO.IsVoid = false;
                            inventoryIO.EffectiveDate = effectiveDate;
                            //虚拟消耗写虚拟库存
                            ((List<InventoryTransaction>)inventoryTransactionList).AddRange(this.RecordInventory(inventoryIO));
                        }
                        // The virtual transactions were appended to the list drawn from the line
                        // (a List built by BackflushProductLineLocationDetail, which is why the
                        // cast above holds), so this single call writes location transactions for
                        // both. RecordLocationTransaction then compares each group's location with
                        // the current product line to choose a physical or virtual type.
                        this.RecordLocationTransaction(backflushInput, effectiveDate, inventoryTransactionList, false);
                        inventoryTransactionMasterList.AddRange(inventoryTransactionList);
                        backflushInput.InventoryTransactionList = inventoryTransactionList;
                    }
                    else if (backflushInput.OrderBomDetail.BackFlushMethod == BackFlushMethod.Flow)
                    {
                        //流水线组件倒冲
                        PlanBackflush planBackflush = new PlanBackflush();
                        // Flow: nothing is drawn now. A PlanBackflush row is stored open (IsClose
                        // false) with the order-unit Qty and UnitQty kept separate. No inventory
                        // transactions are added to the result or set on the input.
                        planBackflush.ProductLine = backflushInput.ProductLine;
                        planBackflush.ProductLineFacility = backflushInput.ProductLineFacility;
                        planBackflush.OrderNo = backflushInput.OrderNo;
                        planBackflush.OrderType = backflushInput.OrderType;
                        planBackflush.OrderSubType = backflushInput.OrderSubType;
                        planBackflush.OrderDetailSequence = backflushInput.OrderDetailSequence;
                        planBackflush.OrderDetailId = backflushInput.OrderDetailId;
                        planBackflush.OrderBomDetailId = backflushInput.OrderBomDetail.Id;
                        planBackflush.OrderBomDetailSequence = backflushInput.OrderBomDetail.Sequence;
                        planBackflush.ReceiptNo = backflushInput.ReceiptNo;
                        planBackflush.ReceiptDetailId = backflushInput.ReceiptDetailId;
                        planBackflush.ReceiptDetailSequence = backflushInput.ReceiptDetailSequence;
                        planBackflush.Bom = backflushInput.OrderBomDetail.Bom;   //bom
                        planBackflush.FGItem = backflushInput.FGItem;   //成品
                        planBackflush.Item = backflushInput.Item;//组件
                        planBackflush.ItemDescription = backflushInput.OrderBomDetail.ItemDescription;//组件描述
                        planBackflush.ReferenceItemCode = backflushInput.OrderBomDetail.ReferenceItemCode; //组件参考零件号
                        planBackflush.Uom = backflushInput.Uom;   //单位
                        planBackflush.BaseUom = backflushInput.BaseUom; //基本单位
                        planBackflush.UnitQty = backflushInput.UnitQty;
                        planBackflush.ManufactureParty = backflushInput.OrderBomDetail.ManufactureParty;
                        planBackflush.Qty = backflushInput.Qty;
                        planBackflush.IsClose = false;
                        planBackflush.ReserveNo = backflushInput.OrderBomDetail.ReserveNo;
                        planBackflush.ReserveLine = backflushInput.OrderBomDetail.ReserveLine;
                        planBackflush.AUFNR = backflushInput.OrderBomDetail.AUFNR;
                        planBackflush.ICHARG = backflushInput.OrderBomDetail.ICHARG;
                        planBackflush.BWART = backflushInput.OrderBomDetail.BWART;


                        // Persisted straight away; this branch writes no location transaction.
                        this.genericMgr.Create(planBackflush);
                    }

                }
                else
                {
                    // No BOM detail: same steps as MES, drawing line stock and then recording its
                    // location transactions, which leaves the BOM detail fields on the headers
                    // empty.
                    IList<InventoryTransaction> inventoryTransactionList =
                        this.BackflushProductLineLocationDetail(backflushInput, effectiveDate);
                    inventoryTransactionMasterList.AddRange(inventoryTransactionList);
                    this.RecordLocationTransaction(backflushInput, effectiveDate, inventoryTransactionList, false);
                    backflushInput.InventoryTransactionList = inventoryTransactionList;
                }

            }

            return inventoryTransactionMasterList;
        }

        #endregion BackflushProductMaterial

        /// <summary>
        /// Allocates the required base quantity greedily over the input's product-line stock
        /// details in list order, so list order decides which stock is used first. Each detail
        /// touched is updated and yields one negative inventory transaction. The method returns an
        /// empty list when there are no details. Example: 20 required over details with 8 and 15
        /// remaining gives -8 (first detail closed), then -12, and the loop stops.
        /// </summary>
        private IList<InventoryTransaction> BackflushProductLineLocationDetail(BackflushInput backflushInput, DateTime effectiveDate)
        {
            IList<InventoryTransaction> inventoryTransactionList = new List<InventoryTransaction>();
            if (backflushInput.ProductLineLocationDetailList != null &&
                    backflushInput.ProductLineLocationDetailList.Count > 0)
            {
                // Required amount in base units; it shrinks as each detail gives stock.
                decimal backFlushQty = backflushInput.Qty * backflushInput.UnitQty;
                foreach (ProductLineLocationDetail productLineLocationDetail in backflushInput.ProductLineLocationDetailList)
                {
                    // Details with nothing left are skipped without ending the loop.
                    if (productLineLocationDetail.RemainBackFlushQty == 0)
                    {
                        continue;
                    }
                    else if (backFlushQty > 0)
                    {
                        SettleBillTransaction settleBillTransaction = null;
                        // Consignment stock with a plan bill is settled for exactly the amount
                        // this detail gives, before the split below, so the acting bill matches
                        // the quantity taken. Example: giving 12 base units against a plan bill
                        // UnitQty of 4 settles 3.
                        if (productLineLocationDetail.IsConsignment && productLineLocationDetail.PlanBill != null)
                        {
                            // The plan bill is loaded by the id held on the detail, and its
                            // current location is set to where the stock came from.
                            PlanBill pb = genericMgr.FindById<PlanBill>(productLineLocationDetail.PlanBill.Value);
                            pb.CurrentLocation = productLineLocationDetail.LocationFrom;
                            // What this detail gives now, in bill units.
                            pb.CurrentActingQty = Math.Min(backFlushQty, productLineLocationDetail.RemainBackFlushQty) / pb.UnitQty;
                            // The returned settle transaction supplies the acting bill, its
                            // quantity and the bill transaction id set further down.
                            settleBillTransaction = this.billMgr.SettleBill(pb, effectiveDate);
                        }

                        InventoryTransaction inventoryTransaction = new InventoryTransaction();
                        inventoryTransaction.LocationLotDetailId = productLineLocationDetail.Id;
                        // Location is the product line and Bin its facility, so
                        // RecordLocationTransaction groups these rows under the product line's
                        // code.
                        inventoryTransaction.Location = productLineLocationDetail.ProductLine;
                        inventoryTransaction.Bin = productLineLocationDetail.ProductLineFacility;
                        inventoryTransaction.Item = productLineLocationDetail.Item;
                        inventoryTransaction.HuId = productLineLocationDetail.HuId;
                        inventoryTransaction.LotNo = productLineLocationDetail.LotNo;
                        // Detail fully used: take all it has left, close it, and carry the rest of
                        // the requirement to the next detail.
                        if (backFlushQty >= productLineLocationDetail.RemainBackFlushQty)
                        {
                            backFlushQty -= productLineLocationDetail.RemainBackFlushQty;
                            inventoryTransaction.Qty = -productLineLocationDetail.RemainBackFlushQty;
                            productLineLocationDetail.BackFlushQty += productLineLocationDetail.RemainBackFlushQty;
                            productLineLocationDetail.IsClose = true;
                        }
                        else
                        {
                            // Requirement fits within this detail: take the rest and zero the
                            // counter, which ends the loop at the next detail.
                            inventoryTransaction.Qty = -backFlushQty;
                            productLineLocationDetail.BackFlushQty += backFlushQty;
                            backFlushQty = 0;
                            // The detail closes here only if RemainBackFlushQty reads zero after
                            // BackFlushQty grew.
                            if (productLineLocationDetail.RemainBackFlushQty == 0)
                            {
                                productLineLocationDetail.IsClose = true;
                            }
                        }
                        // Each changed detail is saved as it is processed.
                        genericMgr.Update(productLineLocationDetail);
                        // Any consignment stock was settled above, so the transaction is written
                        // as non-consignment with no plan bill quantity. It keeps the plan bill id
                        // and carries the acting bill when one was made.
                        inventoryTransaction.IsCreatePlanBill = false;
                        inventoryTransaction.IsConsignment = false;
                        inventoryTransaction.PlanBill = productLineLocationDetail.PlanBill;
                        inventoryTransaction.PlanBillQty = 0;
                        if (settleBillTransaction != null)
                        {
                            inventoryTransaction.ActingBill = settleBillTransaction.ActingBill;
                            inventoryTransaction.ActingBillQty = settleBillTransaction.BillQty;
                            inventoryTransaction.BillTransactionId = settleBillTransaction.Id;
                        }
                        inventoryTransaction.QualityType = productLineLocationDetail.QualityType;
                        inventoryTransaction.IsFreeze = false;
                        // Only qualified stock counts as available to promise.
                        inventoryTransaction.IsATP = (productLineLocationDetail.QualityType == QualityType.Qualified);
                        inventoryTransaction.OccupyType = OccupyType.None;
                        // Drawn stock carries no occupancy.
                        inventoryTransaction.OccupyReferenceNo = null;
                        inventoryTransaction.Operation = productLineLocationDetail.Operation; //倒冲项目
                        inventoryTransaction.OpReference = productLineLocationDetail.OpReference; //倒冲项目

                        // OrgLocation keeps the location the line stock came from.
                        inventoryTransaction.OrgLocation = productLineLocationDetail.LocationFrom;
                        inventoryTransaction.ReserveNo = productLineLocationDetail.ReserveNo;
                        inventoryTransaction.ReserveLine = productLineLocationDetail.ReserveLine;
                        inventoryTransaction.AUFNR = productLineLocationDetail.AUFNR;
                        inventoryTransaction.BWART = productLineLocationDetail.BWART;
                        inventoryTransaction.ICHARG = productLineLocationDetail.ICHARG;
                        inventoryTransaction.NotReport = productLineLocationDetail.NotReport;


                        inventoryTransactionList.Add(inventoryTransaction);
                    }
                    else
                    {
                        // Nothing left to take; later details stay untouched.
                        break;
                    }
                }
            }

            return inventoryTransactionList;
        }

        /// <summary>
        /// Turns one backflush input's inventory transactions into LocationTransaction headers, one
        /// per distinct quality type, HU, lot, location and acting bill, each followed by its
        /// detail rows. A null or empty list writes nothing. CurrentProductLine must be set on the
        /// input, since its code and parties are read for every group.
        /// </summary>
        private void RecordLocationTransaction(BackflushInput backflushInput, DateTime effectiveDate,
            IList<InventoryTransaction> inventoryTransactionList, bool isVoid)
        {
            if (inventoryTransactionList != null && inventoryTransactionList.Count > 0)
            {
                // Group sums stay in base units; they are converted to order units when each
                // header is filled.
                var groupedLocTrans = from trans in inventoryTransactionList
                                      group trans by new { trans.QualityType, trans.HuId, trans.LotNo, trans.Location, trans.ActingBill }
                                          into result
                                          select new
                                          {
                                              QualityType = result.Key.QualityType,
                                              HuId = result.Key.HuId,
                                              LotNo = result.Key.LotNo,
                                              Location = result.Key.Location,
                                              Qty = result.Sum(g => g.Qty),
                                              ActingBill = result.Key.ActingBill,
                                              ActingBillQty = result.Sum(g => g.ActingBillQty),
                                              list = result.ToList()
                                          };
                // Taken once so every header from this call shares the same CreateDate.
                DateTime now = DateTime.Now;
                foreach (var groupedLocTran in groupedLocTrans)
                {
                    LocationTransaction locTrans = new LocationTransaction();

                    locTrans.OrderNo = backflushInput.OrderNo;
                    locTrans.OrderType = backflushInput.OrderType;
                    locTrans.OrderSubType = backflushInput.OrderSubType;
                    locTrans.OrderDetailSequence = backflushInput.OrderDetailSequence;
                    locTrans.OrderDetailId = backflushInput.OrderDetailId;
                    // BOM detail fields are only set when the input has one; the no-BOM path
                    // leaves them empty.
                    if (backflushInput.OrderBomDetail != null)
                    {
                        locTrans.OrderBomDetailId = backflushInput.OrderBomDetail.Id;
                        locTrans.OrderBomDetailSequence = backflushInput.OrderBomDetail.Sequence;
                    }
                    locTrans.ReceiptNo = backflushInput.ReceiptNo;
                    locTrans.ReceiptDetailId = backflushInput.ReceiptDetailId;
                    locTrans.ReceiptDetailSequence = backflushInput.ReceiptDetailSequence;
                    if (backflushInput.TraceCode != null)
                    {
                        locTrans.TraceCode = backflushInput.TraceCode;
                    }
                    locTrans.Item = backflushInput.Item;
                    locTrans.Uom = backflushInput.Uom;
                    locTrans.BaseUom = backflushInput.BaseUom;
                    // Base to order units: a group summing to -15 with UnitQty 2 gives -7.5.
                    locTrans.Qty = groupedLocTran.Qty / backflushInput.UnitQty;
                    locTrans.UnitQty = backflushInput.UnitQty;
                    locTrans.IsConsignment = false;
                    locTrans.PlanBillQty = 0;
                    if (groupedLocTran.ActingBill != null)
                    {
                        locTrans.ActingBill = groupedLocTran.ActingBill.Value;
                    }
                    locTrans.ActingBillQty = groupedLocTran.ActingBillQty / backflushInput.UnitQty;
                    locTrans.QualityType = groupedLocTran.QualityType;
                    locTrans.HuId = groupedLocTran.HuId;
                    locTrans.LotNo = groupedLocTran.LotNo;

                    // Non-void returns use the virtual return types. Otherwise, stock from a
                    // location other than the current product line is a physical issue, and stock
                    // on the line itself is a virtual one. Order types other than Production and
                    // SubContractIssue get no type here.
                    if (!isVoid)
                    {
                        if (backflushInput.OrderType == OrderType.Production)
                        {
                            if (backflushInput.OrderSubType == OrderSubType.Return)
                            {
                                locTrans.TransactionType = TransactionType.VI_ProdBackflushR;
                            }
                            else
                            {
                                if (backflushInput.CurrentProductLine.Code != groupedLocTran.Location)
                                {  //不是上线库存按物理事务消耗
                                    locTrans.TransactionType = TransactionType.ISS_WO;
                                }
                                else
                                { //上线按虚拟事务消耗
                                    locTrans.TransactionType = TransactionType.VI_ProdBackflush;
                                }
                            }
                        }
                        else if (backflushInput.OrderType == OrderType.SubContractIssue)
                        {
                            if (backflushInput.OrderSubType == OrderSubType.Return)
                            {
                                locTrans.TransactionType = TransactionType.VI_SCISS;
                            }
                            else
                            {
                                if (backflushInput.CurrentProductLine.Code != groupedLocTran.Location)
                                {  //不是上线库存按物理事务消耗
                                    locTrans.TransactionType = TransactionType.ISS_SCRTN;
                                }
                                else
                                {  //上线按虚拟事务消耗
                                    locTrans.TransactionType = TransactionType.VI_SCRCPT;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Void rows, as written by the cancel path, pick the void counterpart by
                        // subtype and order type, without the location check.
                        if (backflushInput.OrderSubType == OrderSubType.Return)
                        {
                            if (backflushInput.OrderType == OrderType.Production)
                            {
                                locTrans.TransactionType = TransactionType.VI_ProdBackflushR_VOID;
                            }
                            else if (backflushInput.OrderType == OrderType.SubContractIssue)
                            {
                                locTrans.TransactionType = TransactionType.VI_SCISS_VOID;
                            }
                        }
                        else
                        {
                            if (backflushInput.OrderType == OrderType.Production)
                            {
                                locTrans.TransactionType = TransactionType.ISS_WO_VOID;
                            }
                            else if (backflushInput.OrderType == OrderType.SubContractIssue)
                            {
                                locTrans.TransactionType = TransactionType.ISS_SCRTN_VOID;
                            }
                        }
                    }

                    // Every header is written as OUT, returns and voids included; the sign of Qty
                    // carries the direction.
                    locTrans.IOType = TransactionIOType.OUT;
                    // Stock off the line takes its party from the region of that Location, loaded
                    // by code; stock on the line uses the product line's own PartyFrom.
                    locTrans.PartyFrom = backflushInput.CurrentProductLine.Code != groupedLocTran.Location ? genericMgr.FindById<Location>(groupedLocTran.Location).Region : backflushInput.CurrentProductLine.PartyFrom;
                    locTrans.PartyTo = backflushInput.CurrentProductLine.PartyTo;
                    locTrans.LocationFrom = groupedLocTran.Location;
                    locTrans.LocationIOReason = string.Empty;

                    locTrans.EffectiveDate = effectiveDate;
                    locTrans.CreateUserId = SecurityContextHolder.Get().Id;
                    locTrans.CreateDate = now;
                    locTrans.IpNo = backflushInput.IpNo;


                    genericMgr.Create(locTrans);
                    // Details are written after the header is created, with the group's own
                    // transactions.
                    RecordLocationTransactionDetail(locTrans, groupedLocTran.list);
                }
            }
        }

        #region CancelBackflushProductMaterial



        /// <summary>
        /// Same as the overload below, with the current time as effective date.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> CancelBackflushProductMaterial(IList<BackflushInput> backflushInputList)
        {
            return this.CancelBackflushProductMaterial(backflushInputList, DateTime.Now);
        }

        /// <summary>
        /// Reverses backflushes by writing one inventory movement per input at the input's
        /// Location, for the full base quantity with void types, then records its location
        /// transactions as void. The signs are the reverse of a backflush: a normal input puts
        /// stock back and a return takes it out. Example: Qty 10 with UnitQty 2 gives +20 for a
        /// normal input and -20 for a return. No HU or lot is set on the movement.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> CancelBackflushProductMaterial(IList<BackflushInput> backflushInputList, DateTime effectiveDate)
        {
            List<InventoryTransaction> inventoryTransactionMasterList = new List<InventoryTransaction>();
            foreach (BackflushInput backflushInput in backflushInputList)
            {
                InventoryIO inventoryIO = new InventoryIO();
                inventoryIO.Location = backflushInput.Location;
                inventoryIO.Item = backflushInput.Item;
                inventoryIO.QualityType = QualityType.Qualified;
                inventoryIO.IsATP = true;
                inventoryIO.IsFreeze = false;
                if (backflushInput.OrderSubType == OrderSubType.Return)
                {
                    inventoryIO.Qty = -backflushInput.Qty * backflushInput.UnitQty;
                    if (backflushInput.OrderType == OrderType.Production)
                    {
                        inventoryIO.TransactionType = TransactionType.VI_ProdBackflushR_VOID;
                    }
                    else if (backflushInput.OrderType == OrderType.SubContractIssue)
                    {
                        inventoryIO.TransactionType = TransactionType.VI_SCISS_VOID;
                    }
                }
                else
                {
                    inventoryIO.Qty = backflushInput.Qty * backflushInput.UnitQty;
                    if (backflushInput.OrderType == OrderType.Production)
                    {
                        inventoryIO.TransactionType = TransactionType.ISS_WO_VOID;
                    }
                    else if (backflushInput.OrderType == OrderType.SubContractIssue)
                    {
                        inventoryIO.TransactionType = TransactionType.ISS_SCRTN_VOID;
                    }
                }
                inventoryIO.IsVoid = true;
                inventoryIO.EffectiveDate = effectiveDate;

                IList<InventoryTransaction> inventoryTransactionList = 
                    this.RecordInventory(inventoryIO);
                // isVoid true makes RecordLocationTransaction choose the void types.
                this.RecordLocationTransaction(backflushInput, effectiveDate, inventoryTransactionList, true);
                inventoryTransactionMasterList.AddRange(inventoryTransactionList);
                // Stored on the input, as in the backflush path, so callers can see the void
                // transactions per input.
                backflushInput.InventoryTransactionList = inventoryTransactionList;
            }

            return inventoryTransactionMasterList;
        }

        #endregion CancelBackflushProductMaterial

        #region InventoryInspect

        /// <summary>
        /// Delegates with the current time as effective date.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InventoryInspect(InspectMaster inspectMaster)
        {
            return this.InventoryInspect(inspectMaster, DateTime.Now);
        }

        /// <summary>
        /// Puts stock under inspection at the same location: for each detail, qualified stock is
        /// issued and then received back as Inspect quality, occupied by the inspection number.
        /// Returns null, not an empty list, when there are no details. Otherwise it returns both
        /// the issue and the receive transactions, in processing order.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InventoryInspect(InspectMaster inspectMaster, DateTime effectiveDate)
        {
            if (inspectMaster.InspectDetails == null || inspectMaster.InspectDetails.Count == 0)
            {
                return null;
            }
            else
            {
                List<InventoryTransaction> inventoryTransactionList = new List<InventoryTransaction>();
                // Sorting by IsConsignment descending handles consignment details before the
                // others.
                foreach (InspectDetail inspectDetail in
                    inspectMaster.InspectDetails.OrderByDescending(det => det.IsConsignment))
                {
                    //写库存
                    InventoryIO inventoryIO = new InventoryIO();
                    inventoryIO.Location = inspectDetail.LocationFrom;
                    inventoryIO.Item = inspectDetail.Item;
                    inventoryIO.HuId = inspectDetail.HuId;
                    // Issue in base units as a negative quantity: inspecting 5 with UnitQty 10
                    // takes -50.
                    inventoryIO.Qty = -inspectDetail.InspectQty * inspectDetail.UnitQty;
                    inventoryIO.LotNo = inspectDetail.LotNo;
                    inventoryIO.QualityType = QualityType.Qualified;
                    inventoryIO.IsATP = true;
                    inventoryIO.IsFreeze = false;
                    inventoryIO.IsCreatePlanBill = false;
                    inventoryIO.IsConsignment = inspectDetail.IsConsignment;
                    inventoryIO.PlanBill = inspectDetail.PlanBill;
                    inventoryIO.ActingBill = null;
                    inventoryIO.TransactionType = inspectMaster.IsATP ?
                        TransactionType.INP_ATP_Issue : TransactionType.INP_QC_Issue;
                    inventoryIO.OccupyType = OccupyType.None;
                    inventoryIO.OccupyReferenceNo = null;
                    inventoryIO.IsVoid = false;
                    inventoryIO.EffectiveDate = effectiveDate;
                    inventoryIO.ManufactureParty = inspectDetail.ManufactureParty;
                    IList<InventoryTransaction> inventoryTransactionOut = this.RecordInventory(inventoryIO);
                    // Issue side: isIssue true makes the headers OUT with Qualified quality.
                    this.RecordLocationTransaction(inspectDetail, inspectMaster, effectiveDate, inventoryTransactionOut, true);

                    inventoryTransactionList.AddRange(inventoryTransactionOut);

                    // One receive is written per issue transaction, copying that transaction's
                    // consignment flag and plan bill. This keeps the stock under inspection tied
                    // to the billing of the stock it came from.
                    foreach (InventoryTransaction inventoryTransaction in inventoryTransactionOut)
                    {
                        InventoryIO inventoryInIO = new InventoryIO();
                        inventoryInIO.Location = inspectDetail.LocationFrom;
                        inventoryInIO.Item = inspectDetail.Item;
                        inventoryInIO.HuId = inspectDetail.HuId;
                        // The issue quantity is negative, so negating it receives the same amount
                        // back, e.g. -50 becomes +50.
                        inventoryInIO.Qty = -inventoryTransaction.Qty;
                        inventoryInIO.LotNo = inspectDetail.LotNo;
                        inventoryInIO.QualityType = QualityType.Inspect;
                        // Whether the stock under inspection still counts as available to promise
                        // follows the inspection's IsATP flag.
                        inventoryInIO.IsATP = inspectMaster.IsATP;
                        inventoryInIO.IsFreeze = false;
                        inventoryInIO.IsCreatePlanBill = false;
                        inventoryInIO.IsConsignment = inventoryTransaction.IsConsignment;
                        inventoryInIO.PlanBill = inventoryTransaction.PlanBill;
                        inventoryInIO.ActingBill = null;
                        inventoryInIO.TransactionType = inspectMaster.IsATP ?
                            TransactionType.INP_ATP_Receive : TransactionType.INP_QC_Receive;
                        // The Inspect occupy type together with the inspection number marks this
                        // stock as held by that inspection.
                        inventoryInIO.OccupyType = OccupyType.Inspect;
                        inventoryInIO.OccupyReferenceNo = inspectMaster.InspectNo;
                        inventoryInIO.IsVoid = false;
                        inventoryInIO.EffectiveDate = effectiveDate;
                        IList<InventoryTransaction> inventoryTransactionIn = this.RecordInventory(inventoryInIO);
                        this.RecordLocationTransaction(inspectDetail, inspectMaster, effectiveDate, inventoryTransactionIn, false);

                        inventoryTransactionList.AddRange(inventoryTransactionIn);
                    }
                }

                return inventoryTransactionList;
            }
        }

        /// <summary>
        /// Writes LocationTransaction headers for one inspection detail, grouping the transactions
        /// by consignment flag, plan bill and acting bill, and converting each group's sums to
        /// order units by UnitQty. isIssue chooses OUT with Qualified quality and an issue type, or
        /// IN with Inspect quality and a receive type; ATP or QC types follow the inspection's
        /// IsATP. The list must not be null, since it is grouped without a check.
        /// </summary>
        private void RecordLocationTransaction(InspectDetail inspectDetail, InspectMaster inspectMaster, DateTime effectiveDate, IList<InventoryTransaction> inventoryTransactionList, bool isIssue)
        {
            DateTime now = DateTime.Now;
            var groupedInvIOs = from trans in inventoryTransactionList
                                group trans by new { trans.IsConsignment, trans.PlanBill, trans.ActingBill }
                                into result
                                select new
                                {
                                    IsConsignment = result.Key.IsConsignment,
                                    PlanBill = result.Key.PlanBill,
                                    ActingBill = result.Key.ActingBill,
                                    Qty = result.Sum(trans => trans.Qty),
                                    PlanBillQty = result.Sum(trans => trans.PlanBillQty),
                                    ActingBillQty = result.Sum(trans => trans.ActingBillQty),
                                    list = result.ToList()
                                };
            foreach (var invIO in groupedInvIOs)
            {
                LocationTransaction locTrans = new LocationTransaction();
                locTrans.OrderNo = inspectDetail.InspectNo;
                locTrans.OrderDetailSequence = inspectDetail.Sequence;
                locTrans.OrderDetailId = inspectDetail.Id;
                locTrans.Item = inspectDetail.Item;
                locTrans.Uom = inspectDetail.Uom;
                locTrans.BaseUom = inspectDetail.BaseUom;
                // E.g. a group summing to -50 with UnitQty 10 gives a header Qty of -5.
                locTrans.Qty = invIO.Qty / inspectDetail.UnitQty;
                locTrans.UnitQty = inspectDetail.UnitQty;
                locTrans.IsConsignment = invIO.IsConsignment;
                // A plan bill is only written for consignment groups.
                if (invIO.IsConsignment && invIO.PlanBill != null)
                {
                    locTrans.PlanBill = invIO.PlanBill.Value;
                }
                locTrans.PlanBillQty = invIO.PlanBillQty / inspectDetail.UnitQty;
                if (invIO.ActingBill != null)
                {
                    locTrans.ActingBill = invIO.ActingBill.Value;
                }
                locTrans.ActingBillQty = invIO.ActingBillQty / inspectDetail.UnitQty;
                locTrans.QualityType = isIssue ? QualityType.Qualified : QualityType.Inspect;
                locTrans.HuId = inspectDetail.HuId;
                locTrans.LotNo = inspectDetail.LotNo;
                locTrans.TransactionType = isIssue ?
                    (inspectMaster.IsATP ? TransactionType.INP_ATP_Issue : TransactionType.INP_QC_Issue)
                    :
                    (inspectMaster.IsATP ? TransactionType.INP_ATP_Receive : TransactionType.INP_QC_Receive);
                locTrans.IOType = isIssue ? TransactionIOType.OUT : TransactionIOType.IN;
                // From and to are the same region and location, because inspection changes quality
                // and occupancy, not place.
                locTrans.PartyFrom = inspectMaster.Region;
                locTrans.PartyTo = inspectMaster.Region;
                locTrans.LocationFrom = inspectDetail.LocationFrom;
                locTrans.LocationTo = inspectDetail.LocationFrom;
                locTrans.LocationIOReason = string.Empty;
                locTrans.EffectiveDate = effectiveDate;
                locTrans.CreateUserId = SecurityContextHolder.Get().Id;
                locTrans.CreateDate = now;
                // Header first, then its detail rows from the group's transactions.
                this.genericMgr.Create(locTrans);
                this.RecordLocationTransactionDetail(locTrans, invIO.list);
            }
        }


        #endregion InventoryInspect

        #region InspectJudge

        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InspectJudge(InspectMaster inspectMaster, IList<InspectResult> inspectResultList)
        {
            // Delegates with the current time as effective date.
            return this.InspectJudge(inspectMaster, inspectResultList, DateTime.Now);
        }
        #endregion
        #endregion public method

    }


}
