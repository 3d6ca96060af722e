/*
 * Posts one inventory movement to location lot details and returns the inventory transactions it
 * produced. RecordInventory checks the date against the open finance period, then picks a path: a
 * named lot detail, a barcode (HU), consignment stock, or ordinary stock. Ordinary and consignment
 * movements first offset existing lots through BackflushInventory, which lowers inventoryIO.Qty in
 * place as it consumes quantity. Because of that shared state, the callers re-check Qty after
 * every pass and send any remainder to CreateNewLocationLotDetail. Consignment quantities are
 * settled through billMgr.SettleBill, and VoidBill supplies the bill transaction otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.Daldezo.Entity;
using com.Daldezo.Entity.INV;
using com.Daldezo.Persistence;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.VIEW;
using Castle.Services.Transaction;
using NHibernate;
using com.Daldezo.Entity.BIL;
using com.Daldezo.Service.Impl;

namespace com.Daldezo.Service.Impl
{
    public partial class LocationDetailMgrImpl : BaseMgr, ILocationDetailMgr
    {
        /// <summary>
        /// 记录库存明细和创建库存事务。
        /// </summary>
        /// <param name="inventoryIO">入账单</param>
        /// <returns>库存事务单</returns>
        private IList<InventoryTransaction> RecordInventory(InventoryIO inventoryIO)
        {
            //检查日期
            FinanceCalendar financeCalendar = financeCalendarMgr.GetNowEffectiveFinanceCalendar();
            // Dates before the start of the open finance period are rejected; the start itself
            // is valid.
            if (financeCalendar.StartDate > inventoryIO.EffectiveDate)
            {
                throw new BusinessException(string.Format("库存的生效日期{0}小于当前财政月的开始日期{1}，不能进行库存操作。", inventoryIO.EffectiveDate, financeCalendar.StartDate));
            }

            // Collects every transaction created on any path. Backflushing can add one entry per
            // lot touched, so a single call can return several entries, or none when Qty is zero
            // on the barcode path.
            IList<InventoryTransaction> inventoryTransactionList = new List<InventoryTransaction>();
            // A given lot detail id takes priority over every other field. That lot is emptied
            // whatever quantity inventoryIO carries.
            if (inventoryIO.LocationLotDetailId != null)
            {
                #region LocationLotDetailId不为空
                LocationLotDetail locationLotDetail = genericMgr.FindById<LocationLotDetail>(inventoryIO.LocationLotDetailId.Value);
                // Lots that carry a barcode may only be moved through the barcode path below, so a
                // direct lot id is refused for them.
                if (!string.IsNullOrWhiteSpace(locationLotDetail.HuId))
                {
                    throw new TechnicalException("条码库存不能指定库存明细出库。");
                }

                // The transaction records the negation of the lot's whole quantity, with no bill
                // transaction. Example: a lot of 7 gives a transaction of -7, and the lot is then
                // set to 0.
                inventoryTransactionList.Add(CreateInventoryTransaction(locationLotDetail, 0 - locationLotDetail.Qty, false, null));
                locationLotDetail.Qty = 0;

                this.genericMgr.Update(locationLotDetail);
                #endregion
            }
            else
            {
                #region LocationLotDetailId为空
                // Barcode stock is handled whole. A positive Qty receives the barcode, and a
                // negative Qty issues it. A Qty of zero matches neither branch and leaves the list
                // empty.
                if (!string.IsNullOrWhiteSpace(inventoryIO.HuId))
                {
                    #region 条码库存
                    if (inventoryIO.Qty > 0)
                    {
                        #region 检查条码是否在途或者已到达
                        // A barcode already loaded in a location, or shipped between locations,
                        // cannot be received again. Any other status lets it through.
                        HuStatus huStatus = huMgr.GetHuStatus(inventoryIO.HuId);
                        if (huStatus.Status == CodeMaster.HuStatus.Loaded)
                        {
                            throw new BusinessException(Resources.INV.LocationLotDetail.Errors_HuIsAlreadyInLocation, inventoryIO.HuId, huStatus.Location);
                        }
                        else if (huStatus.Status == CodeMaster.HuStatus.Shipped)
                        {
                            throw new BusinessException("条码{0}是从库位{1}到库位{2}的在途库存，不能重复入库。", inventoryIO.HuId, huStatus.LocationFrom, huStatus.LocationTo);
                        }
                        // The lot number comes from the barcode's status record, not from the
                        // caller, so the new lot matches the barcode.
                        inventoryIO.LotNo = huStatus.LotNo;
                        #endregion

                        // No offsetting of negative stock happens for barcodes. The received
                        // quantity always becomes a new lot detail.
                        CreateNewLocationLotDetail(inventoryIO, inventoryTransactionList);
                    }
                    else if (inventoryIO.Qty < 0)
                    {
                        #region 出库
                        // The barcode must already sit in a lot detail, at the same location as
                        // the request, and that lot must not be frozen.
                        LocationLotDetail locationLotDetail = GetHuLocationLotDetail(inventoryIO.HuId);

                        if (locationLotDetail == null)
                        { throw new BusinessException(Resources.INV.LocationLotDetail.Errors_HuNotInAnyLocation, inventoryIO.HuId); }

                        if (locationLotDetail.Location != inventoryIO.Location)
                        { throw new BusinessException(Resources.INV.LocationLotDetail.Errors_HuNotInSpecifiedLocation, inventoryIO.HuId, inventoryIO.Location); }

                        // The issue must take the whole barcode quantity. Example: a lot of 10
                        // with Qty -10 sums to 0 and passes. Qty -6 sums to 4 and is rejected.
                        if (locationLotDetail.Qty + inventoryIO.Qty != 0)
                        { throw new BusinessException(Resources.INV.LocationLotDetail.Errors_HuQtyNotEqualShipQty, inventoryIO.HuId, locationLotDetail.Qty.ToString("0.###"), inventoryIO.Qty.ToString("0.###")); }

                        if (locationLotDetail.IsFreeze)
                        { throw new BusinessException(Resources.INV.LocationLotDetail.Errors_HuFrozenCantShip, inventoryIO.HuId); }

                        // Occupancy checks add their messages to this one exception instead of
                        // throwing at once. All problems are then reported together, and only when
                        // at least one was found.
                        BusinessException businessException = new BusinessException();

                        // The occupancy checks run only when the request's occupy type differs
                        // from the lot's. The request type picks the check and passes its
                        // reference number. An unmatched type adds no message.
                        if (inventoryIO.OccupyType != locationLotDetail.OccupyType)
                        {
                            if (inventoryIO.OccupyType == CodeMaster.OccupyType.None)
                            { CheckLocationLotDetailOccupied(locationLotDetail, businessException); }
                            else if (inventoryIO.OccupyType == CodeMaster.OccupyType.Inspection)
                            { CheckLocationLotDetailOccupiedByInspectOrder(locationLotDetail, inventoryIO.OccupyReferenceNo, businessException); }
                            else if (inventoryIO.OccupyType == CodeMaster.OccupyType.PickList)
                            { CheckLocationLotDetailOccupiedByPickList(locationLotDetail, inventoryIO.OccupyReferenceNo, businessException); }
                            else if (inventoryIO.OccupyType == CodeMaster.OccupyType.Sequence)
                            { CheckLocationLotDetailOccupiedBySequenceOrder(locationLotDetail, inventoryIO.OccupyReferenceNo, businessException); }
                            else if (inventoryIO.OccupyType == CodeMaster.OccupyType.Mis)
                            { CheckLocationLotDetailOccupiedByMiscOrder(locationLotDetail, inventoryIO.OccupyReferenceNo, businessException); }
                        }

                        if (businessException.HasMessage)
                        {
                            throw businessException;
                        }

                        SettleBillTransaction billTransaction = null;
                        // Settlement happens only for a consignment lot that has a plan bill, and
                        // only for the listed issue, unpick, occupy, inspection and
                        // count-adjustment transaction types. Other types fall through to
                        // VoidBill.
                        if (locationLotDetail.IsConsignment && locationLotDetail.PlanBill.HasValue && (inventoryIO.TransactionType == com.Daldezo.CodeMaster.TransactionType.INT_HU_UNPICK
                            || inventoryIO.TransactionType == com.Daldezo.CodeMaster.TransactionType.INP_OCCUPY || inventoryIO.TransactionType == com.Daldezo.CodeMaster.TransactionType.INP_ISS_INSP
                            || inventoryIO.TransactionType == com.Daldezo.CodeMaster.TransactionType.INP_ISS_RTN || inventoryIO.TransactionType == com.Daldezo.CodeMaster.TransactionType.INP_ISS
                             || inventoryIO.TransactionType == CodeMaster.TransactionType.INT_LOC_COUNT_ADJ))
                        {
                            PlanBill planBill = genericMgr.FindById<PlanBill>(locationLotDetail.PlanBill.Value);
                            // The acting quantity converts the issued quantity into plan-bill
                            // units. Example: Qty -10 with UnitQty 2 gives 5.
                            planBill.CurrentActingQty = (-inventoryIO.Qty) / planBill.UnitQty;
                            planBill.CurrentLocation = locationLotDetail.Location;
                            planBill.CurrentHuId = locationLotDetail.HuId;
                            billTransaction = this.billMgr.SettleBill(planBill, inventoryIO.EffectiveDate);
                        }

                        // When no settlement happened, a void bill transaction is used, so the
                        // inventory transaction always gets a bill transaction on this path.
                        if (billTransaction == null)
                        {
                            billTransaction = VoidBill(inventoryIO);
                        }

                        // The transaction is built before the lot quantity changes. Because of the
                        // whole-quantity rule, the lot ends at exactly 0 here.
                        inventoryTransactionList.Add(CreateInventoryTransaction(locationLotDetail, inventoryIO.Qty, inventoryIO.IsCreatePlanBill, billTransaction));
                        locationLotDetail.Qty = locationLotDetail.Qty + inventoryIO.Qty;

                        genericMgr.Update(locationLotDetail);
                        #endregion
                    }
                    #endregion
                }
                else
                {
                    #region 非条码库存
                    IList<LocationLotDetail> backFlushLocLotDetList;
                    // Consignment needs both the flag and a plan bill id. A consignment flag
                    // without a plan bill takes the ordinary branch below.
                    if (inventoryIO.IsConsignment && inventoryIO.PlanBill.HasValue)
                    {
                        #region 寄售
                        if (inventoryIO.Qty > 0)
                        {
                            #region 正数
                            #region 非寄售或者寄售反冲，反冲非寄售
                            // Only unoccupied receipts offset negative stock. An occupied receipt
                            // goes straight to a new lot detail.
                            if (inventoryIO.OccupyType == CodeMaster.OccupyType.None)
                            {
                                //反冲先从被冻住的物料开始
                                if (inventoryIO.Qty > 0)
                                {
                                    // First pass over negative lots, with the query's boolean flag
                                    // set to true. The second pass below repeats with false for
                                    // whatever quantity is left.
                                    backFlushLocLotDetList = this.genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetMinusInventory", new object[]{inventoryIO.Location, 
                                        inventoryIO.Item, inventoryIO.QualityType, inventoryIO.OccupyType, true }, new NHibernate.Type.IType[] { NHibernateUtil.String, 
                                        NHibernateUtil.String, NHibernateUtil.Int16, NHibernateUtil.Int16,NHibernateUtil.Boolean});
                                    this.BackflushInventory(inventoryIO, backFlushLocLotDetList, inventoryTransactionList);
                                }

                                // BackflushInventory has lowered inventoryIO.Qty by what it
                                // consumed. This second pass runs only when some receipt quantity
                                // remains.
                                if (inventoryIO.Qty > 0)
                                {
                                    backFlushLocLotDetList = this.genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetMinusInventory", new object[]{inventoryIO.Location, 
                                        inventoryIO.Item, inventoryIO.QualityType, inventoryIO.OccupyType, false }, new NHibernate.Type.IType[] { NHibernateUtil.String, 
                                        NHibernateUtil.String, NHibernateUtil.Int16, NHibernateUtil.Int16,NHibernateUtil.Boolean});
                                    this.BackflushInventory(inventoryIO, backFlushLocLotDetList, inventoryTransactionList);
                                }
                            }
                            #endregion
                            // Whatever quantity is still left after offsetting negative lots is
                            // stored as a new lot detail.
                            if (inventoryIO.Qty > 0)
                            {
                                this.CreateNewLocationLotDetail(inventoryIO, inventoryTransactionList);
                            }
                            #endregion
                        }
                        else if (inventoryIO.Qty < 0)
                        {
                            #region 负数
                            if (inventoryIO.OccupyType == CodeMaster.OccupyType.None)
                            {
                                //对于寄售反冲，优先从PlanBill.Id相同的LocationLotDetail开始反冲

                                if (inventoryIO.IsVoid)
                                {
                                    backFlushLocLotDetList = this.genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetVoidInventory", new object[]{inventoryIO.Location, 
                                        inventoryIO.Item, inventoryIO.PlanBill.Value, inventoryIO.QualityType, inventoryIO.OccupyType }, new NHibernate.Type.IType[] { NHibernateUtil.String, 
                                        NHibernateUtil.String,NHibernateUtil.Int32, NHibernateUtil.Int16, NHibernateUtil.Int16});
                                    this.BackflushInventory(inventoryIO, backFlushLocLotDetList, inventoryTransactionList);
                                }
                                else
                                {
                                    if (inventoryIO.Qty < 0)
                                    {
                                        backFlushLocLotDetList = this.genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetVoidInventory", new object[]{inventoryIO.Location, 
                                        inventoryIO.Item, inventoryIO.PlanBill.Value, inventoryIO.QualityType, inventoryIO.OccupyType }, new NHibernate.Type.IType[] { NHibernateUtil.String, 
                                        NHibernateUtil.String, NHibernateUtil.Int32, NHibernateUtil.Int16, NHibernateUtil.Int16});
                                        this.BackflushInventory(inventoryIO, backFlushLocLotDetList, inventoryTransactionList);
                                    }
                                }
                            }
                            else
                            {
                                // Occupied consignment issues also filter on the occupy reference
                                // number, so only lots held by that reference are consumed.
                                backFlushLocLotDetList = this.genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetVoidOccupyInventory", new object[]{inventoryIO.Location, 
                                        inventoryIO.Item, inventoryIO.PlanBill.Value, inventoryIO.QualityType, inventoryIO.OccupyType,inventoryIO.OccupyReferenceNo }, 
                                        new NHibernate.Type.IType[] { NHibernateUtil.String, NHibernateUtil.String, NHibernateUtil.Int32, NHibernateUtil.Int16, 
                                        NHibernateUtil.Int16, NHibernateUtil.String});
                                this.BackflushInventory(inventoryIO, backFlushLocLotDetList, inventoryTransactionList);
                            }


                            //反冲了一定的数量之后，反冲数量为负，说明不足，告知异常
                            if (inventoryIO.Qty < 0)
                            {
                                // A consignment issue may never leave negative stock. Any
                                // shortfall loads the plan bill only to name its party in the
                                // error.
                                PlanBill pb = genericMgr.FindById<PlanBill>(inventoryIO.PlanBill.Value);
                                throw new BusinessException(string.Format("供应商{0}的物料{1}在库位{2}中库存不足。",
                                    pb.Party, inventoryIO.Item, inventoryIO.Location));
                            }
                            #endregion
                        }
                        #endregion
                    }
                    else
                    {
                        #region 非寄售库存
                        // Ordinary receipts work like consignment ones but with a single pass over
                        // negative lots, using the flag false.
                        if (inventoryIO.Qty > 0)
                        {
                            //不冻住的优先原则
                            if (inventoryIO.OccupyType == CodeMaster.OccupyType.None)
                            {
                                // Only unoccupied receipts clear negative lots. Example: lots at
                                // -3 and a receipt of 5 bring the lot to 0, and 2 is left for a
                                // new lot.
                                backFlushLocLotDetList = this.genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetMinusInventory", new object[]{inventoryIO.Location, 
                                        inventoryIO.Item, inventoryIO.QualityType, inventoryIO.OccupyType, false }, new NHibernate.Type.IType[] { NHibernateUtil.String, 
                                        NHibernateUtil.String, NHibernateUtil.Int16, NHibernateUtil.Int16,NHibernateUtil.Boolean});
                                this.BackflushInventory(inventoryIO, backFlushLocLotDetList, inventoryTransactionList);
                            }

                            // Runs for any remaining positive quantity, including every occupied
                            // receipt, which skipped the offset pass above.
                            if (inventoryIO.Qty > 0)
                            {
                                this.CreateNewLocationLotDetail(inventoryIO, inventoryTransactionList);
                            }
                        }
                        else if (inventoryIO.Qty < 0)
                        {
                            if (inventoryIO.OccupyType == CodeMaster.OccupyType.None)
                            {
                                // When a manufacture party is given, only that party's consignment
                                // stock is consumed, with the query flag true.
                                if (!string.IsNullOrWhiteSpace(inventoryIO.ManufactureParty))
                                {
                                    //冻住的优先原则，然后寄售的供应商货主

                                    backFlushLocLotDetList = this.genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetManufacturePartyConsignmentInventory", new object[]{inventoryIO.Location, 
                                    inventoryIO.Item, inventoryIO.QualityType, inventoryIO.OccupyType,  true, inventoryIO.ManufactureParty}, 
                                    new NHibernate.Type.IType[] { NHibernateUtil.String, NHibernateUtil.String, NHibernateUtil.Int16, NHibernateUtil.Int16, 
                                        NHibernateUtil.Boolean, NHibernateUtil.String});
                                    this.BackflushInventory(inventoryIO, backFlushLocLotDetList, inventoryTransactionList);

                                    //反冲之后数量仍为负，库位不允许负库存时告知异常
                                    if (inventoryIO.Qty < 0)
                                    {
                                        // A shortfall is an error only when the location forbids
                                        // negative stock. Otherwise the remainder reaches the
                                        // negative-lot step at the end of this branch.
                                        Location tempLocation = TryLoadLocation(inventoryIO);
                                        if (!tempLocation.AllowNegative)
                                        {
                                            throw new BusinessException("物料{0}在库位{1}中的供应商{2}寄售库存不足。", inventoryIO.Item, inventoryIO.Location, inventoryIO.ManufactureParty);
                                        }
                                    }
                                }
                                else if (inventoryIO.IsVoid)
                                {
                                    #region Void先正后负,负为0
                                    // Voids make one pass over positive inventory with the flag
                                    // false. Any remainder becomes a negative lot below.
                                    backFlushLocLotDetList = this.genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetPlusInventory", new object[]{inventoryIO.Location, 
                                        inventoryIO.Item, inventoryIO.QualityType, inventoryIO.OccupyType, false }, new NHibernate.Type.IType[] { NHibernateUtil.String, 
                                        NHibernateUtil.String, NHibernateUtil.Int16, NHibernateUtil.Int16,NHibernateUtil.Boolean});
                                    this.BackflushInventory(inventoryIO, backFlushLocLotDetList, inventoryTransactionList);

                                    #endregion
                                }
                                else
                                {
                                    //冻住的优先原则，紧密优先原则
                                    if (inventoryIO.Qty < 0)
                                    {
                                        // Normal issues consume positive lots with the flag false
                                        // first.
                                        backFlushLocLotDetList = this.genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetPlusInventory", new object[]{inventoryIO.Location, 
                                        inventoryIO.Item, inventoryIO.QualityType, inventoryIO.OccupyType, false }, new NHibernate.Type.IType[] { NHibernateUtil.String, 
                                        NHibernateUtil.String, NHibernateUtil.Int16, NHibernateUtil.Int16,NHibernateUtil.Boolean});
                                        this.BackflushInventory(inventoryIO, backFlushLocLotDetList, inventoryTransactionList);
                                    }

                                    // A second pass with the flag true runs for any shortfall,
                                    // except for INP_PICK transactions, which stop after the first
                                    // pass.
                                    if (inventoryIO.Qty < 0 && inventoryIO.TransactionType != CodeMaster.TransactionType.INP_PICK)
                                    {
                                        backFlushLocLotDetList = this.genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetPlusInventory", new object[]{inventoryIO.Location, 
                                        inventoryIO.Item, inventoryIO.QualityType, inventoryIO.OccupyType, true }, new NHibernate.Type.IType[] { NHibernateUtil.String, 
                                        NHibernateUtil.String, NHibernateUtil.Int16, NHibernateUtil.Int16,NHibernateUtil.Boolean});
                                        this.BackflushInventory(inventoryIO, backFlushLocLotDetList, inventoryTransactionList);
                                    }
                                }
                            }
                            else
                            {
                                if (inventoryIO.Qty < 0)
                                {
                                    // Occupied issues consume only lots held under the same occupy
                                    // type and reference: first with the flag false, then with
                                    // true for any shortfall.
                                    backFlushLocLotDetList = this.genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetOccupyInventory", new object[]{inventoryIO.Location, 
                                        inventoryIO.Item, inventoryIO.QualityType, inventoryIO.OccupyType,inventoryIO.OccupyReferenceNo, false }, 
                                        new NHibernate.Type.IType[] { NHibernateUtil.String, NHibernateUtil.String, NHibernateUtil.Int16, NHibernateUtil.Int16, 
                                        NHibernateUtil.String,NHibernateUtil.Boolean});
                                    this.BackflushInventory(inventoryIO, backFlushLocLotDetList, inventoryTransactionList);
                                }

                                if (inventoryIO.Qty < 0)
                                {
                                    backFlushLocLotDetList = this.genericMgr.FindAllWithNamedQuery<LocationLotDetail>("USP_Busi_GetOccupyInventory", new object[]{inventoryIO.Location, 
                                        inventoryIO.Item, inventoryIO.QualityType, inventoryIO.OccupyType,inventoryIO.OccupyReferenceNo, true }, 
                                        new NHibernate.Type.IType[] { NHibernateUtil.String, NHibernateUtil.String, NHibernateUtil.Int16, NHibernateUtil.Int16, 
                                        NHibernateUtil.String,NHibernateUtil.Boolean});
                                    this.BackflushInventory(inventoryIO, backFlushLocLotDetList, inventoryTransactionList);
                                }
                            }

                            // Any shortfall still left after all passes is written as a new lot
                            // detail carrying the remaining negative quantity.
                            if (inventoryIO.Qty < 0)
                            {
                                this.CreateNewLocationLotDetail(inventoryIO, inventoryTransactionList);
                            }
                        }
                        #endregion
                    }
                    #endregion
                }
                #endregion
            }


            // The caller receives every transaction created, in the order the lots were touched.
            return inventoryTransactionList;
        }

        /// <summary>
        /// Consumes the given lots in list order against inventoryIO.Qty until that quantity
        /// reaches zero or the list ends. Each lot moves toward zero by the smaller of the two
        /// amounts, and each step settles consignment where it applies and adds one inventory
        /// transaction. inventoryIO.Qty is reduced in place, so on return it holds the quantity
        /// still unmatched. A null or empty list changes nothing.
        /// </summary>
        private void BackflushInventory(InventoryIO inventoryIO, IList<LocationLotDetail> backFlushLocLotDetList, IList<InventoryTransaction> inventoryTransactionList)
        {
            // VoidBill is called at most once per call of this method. Later lots without a
            // settlement reuse that first void bill transaction.
            bool isCreated = false;
            SettleBillTransaction voidBillTransaction = new SettleBillTransaction();

            if (backFlushLocLotDetList != null && backFlushLocLotDetList.Count > 0)
            {
                foreach (LocationLotDetail backFlushLocLotDet in backFlushLocLotDetList)
                {
                    // Lots that are already at zero are skipped without creating a transaction.
                    if (backFlushLocLotDet.Qty == 0)
                    {
                        continue;
                    }

                    // Leaves as soon as the whole requested quantity has been matched.
                    if (inventoryIO.Qty == 0)
                    {
                        return;
                    }

                    // The lot's plan bill is loaded only for consignment lots that have one. The
                    // request's plan bill is loaded whenever the request is consignment.
                    PlanBill backFlushPlanBill = backFlushLocLotDet.IsConsignment && backFlushLocLotDet.PlanBill.HasValue ? genericMgr.FindById<PlanBill>(backFlushLocLotDet.PlanBill.Value) : null;
                    PlanBill planBill = inventoryIO.IsConsignment ? TryLoadPlanBill(inventoryIO) : null;

                    // Stock owned by a different bill address is not consumed. Leaving the method
                    // keeps the rest of Qty for the caller's next step.
                    if (backFlushLocLotDet.IsConsignment && planBill != null && backFlushPlanBill.BillAddress != planBill.BillAddress)
                    {
                        //寄售发货库存和寄售入库并不是同一个货主，退出
                        return;
                    }

                    decimal actualQty = 0;

                    if (inventoryIO.Qty > 0)
                    {
                        #region 入库
                        // Receipt against a negative lot. Example: a lot of -5 with Qty 3 gives
                        // -2, still negative, so actual is 3. With Qty 8 the sum is 3, so actual
                        // is 5, which empties the lot.
                        if (backFlushLocLotDet.Qty + inventoryIO.Qty < 0)
                        {
                            actualQty = inventoryIO.Qty;
                        }
                        else
                        {
                            actualQty = -backFlushLocLotDet.Qty;
                        }
                        #endregion
                    }
                    else
                    {
                        #region 出库
                        // Issue against a positive lot. Example: a lot of 10 with Qty -4 gives 6,
                        // so actual is -4. With Qty -12 the sum is -2, so actual is -10, which
                        // empties the lot.
                        if (backFlushLocLotDet.Qty + inventoryIO.Qty > 0)
                        {
                            actualQty = inventoryIO.Qty;
                        }
                        else
                        {
                            actualQty = -backFlushLocLotDet.Qty;
                        }
                        #endregion
                    }

                    // The lot moves by actualQty, either to zero or by the full request. After the
                    // transaction is added, inventoryIO.Qty drops by the same amount, leaving the
                    // unmatched remainder for the next lot.
                    backFlushLocLotDet.Qty += actualQty;
                    genericMgr.Update(backFlushLocLotDet);

                    SettleBillTransaction billTransaction = null;
                    // A non-consignment issue that consumes a consignment lot settles that lot's
                    // plan bill, but only for the listed transaction types.
                    if (inventoryIO.Qty < 0 && planBill == null && backFlushLocLotDet.IsConsignment)
                    {
                        #region 非寄售发货，只做扣减头结算
                        if (inventoryIO.TransactionType == CodeMaster.TransactionType.INP_ISS
                            || inventoryIO.TransactionType == CodeMaster.TransactionType.INT_HU_UNPICK
                            || inventoryIO.TransactionType == CodeMaster.TransactionType.INP_OCCUPY
                            || inventoryIO.TransactionType == CodeMaster.TransactionType.INP_ISS_INSP
                            || inventoryIO.TransactionType == CodeMaster.TransactionType.INT_LOC_COUNT_ADJ)
                        {
                            // The settled quantity is the consumed amount in plan-bill units.
                            // Example: actual -4 with UnitQty 2 settles 2.
                            backFlushPlanBill.CurrentActingQty = (0 - actualQty) / backFlushPlanBill.UnitQty;
                            backFlushPlanBill.CurrentLocation = backFlushLocLotDet.Location;
                            billTransaction = billMgr.SettleBill(backFlushPlanBill, inventoryIO.EffectiveDate);
                        }
                        #endregion
                    }
                    else
                    {
                        // Nothing is settled when a consignment lot belongs to the same plan bill
                        // as the request. Otherwise the lot's bill, the request's bill, or both
                        // are settled. When both are settled, the request's settlement is the one
                        // recorded.
                        if (!(backFlushLocLotDet.IsConsignment && backFlushLocLotDet.PlanBill == planBill.Id))
                        {
                            #region 非寄售发货或者是寄售反冲
                            if (backFlushLocLotDet.IsConsignment)
                            {
                                backFlushPlanBill.CurrentActingQty = (0 - actualQty) / backFlushPlanBill.UnitQty;
                                backFlushPlanBill.CurrentLocation = backFlushLocLotDet.Location;
                                billTransaction = billMgr.SettleBill(backFlushPlanBill, inventoryIO.EffectiveDate);
                            }

                            if (planBill != null)
                            {
                                // Inspect-quality stock is rejected before the request's own plan
                                // bill is settled.
                                if (inventoryIO.QualityType == CodeMaster.QualityType.Inspect)
                                {
                                    //待验物料不能结算
                                    throw new BusinessException("待验物料{0}不能结算。", inventoryIO.Item);
                                }

                                // The request's plan bill settles the signed actual quantity.
                                // Example: actual 6 with UnitQty 3 gives 2.
                                planBill.CurrentActingQty = actualQty / planBill.UnitQty;
                                planBill.CurrentLocation = backFlushLocLotDet.Location;
                                billTransaction = billMgr.SettleBill(planBill, inventoryIO.EffectiveDate);
                            }
                            #endregion
                        }
                    }

                    // Every transaction gets a bill transaction: a settlement result, or else the
                    // single void bill transaction shared within this call.
                    if (billTransaction == null)
                    {
                        if (!isCreated)
                        {
                            billTransaction = VoidBill(inventoryIO);
                            isCreated = true;
                            voidBillTransaction = billTransaction;
                        }
                        else
                        {
                            billTransaction = voidBillTransaction;
                        }
                    }

                    // Receipts build the transaction from the request, linked to the consumed lot.
                    // Issues build it from the lot itself, with no plan bill creation.
                    if (inventoryIO.Qty > 0)
                    {
                        inventoryTransactionList.Add(CreateInventoryTransaction(inventoryIO, actualQty, backFlushLocLotDet, billTransaction));
                    }
                    else
                    {
                        inventoryTransactionList.Add(CreateInventoryTransaction(backFlushLocLotDet, actualQty, false, billTransaction));
                    }
                    //此处计算的其实是反冲后的剩余QTY
                    inventoryIO.Qty -= actualQty;
                }
            }
        }
    }
}
