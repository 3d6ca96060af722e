/*
 * Declares lookups of handling-unit lots and of history stock per location, and the stock
 * movements for shipping, receiving, backflush, inspection, packing, picking and lot settlement.
 * Most movements return a list of inventory transactions, and several come in pairs where one
 * overload also takes an effective date.
 */
using System;
using System.Collections.Generic;
using com.Daldezo.Entity.INP;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.ORD;

namespace com.Daldezo.Service
{
    /// <summary>
    /// Stock of the locations: lookups, and the movements that book it lot by lot.
    /// </summary>
    public interface ILocationDetailMgr
    {
        LocationLotDetail GetHuLocationLotDetail(string huId);

        IList<LocationLotDetail> GetHuLocationLotDetails(IList<string> huIdList);

        /// <summary>
        /// Unlike the handling-unit history lookup below, this one also takes sorting and paging
        /// parameters.
        /// </summary>
        IList<HistoryInventory> GetHistoryLocationDetails(string location, IList<string> itemList, DateTime historyDate, string SortDesc, int PageSize, int Page);

        IList<HuHistoryInventory> GetHuHistoryLocationDetails(string location, IList<string> itemList, DateTime historyDate);

        /// <summary>
        /// IpMgrImpl.CreateIp calls the dated overload once per notice line. It stores each
        /// returned transaction as a location line of the notice, with the sign of the quantity
        /// flipped.
        /// </summary>
        IList<InventoryTransaction> InventoryOut(IpDetail ipDetail);

        IList<InventoryTransaction> InventoryOut(IpDetail ipDetail, DateTime effectiveDate);

        IList<InventoryTransaction> InventoryIn(ReceiptDetail receiptDetail);

        IList<InventoryTransaction> InventoryIn(ReceiptDetail receiptDetail, DateTime effectiveDate);

        /// <summary>
        /// Backflush and its cancellation take the same BackflushInput list, and the cancellation
        /// also has an undated overload.
        /// </summary>
        IList<InventoryTransaction> BackflushProductMaterial(IList<BackflushInput> backflushInputList, DateTime effectiveDate);

        IList<InventoryTransaction> CancelBackflushProductMaterial(IList<BackflushInput> backflushInputList);

        IList<InventoryTransaction> CancelBackflushProductMaterial(IList<BackflushInput> backflushInputList, DateTime effectiveDate);

        IList<InventoryTransaction> InventoryInspect(InspectMaster inspectMaster);

        IList<InventoryTransaction> InventoryInspect(InspectMaster inspectMaster, DateTime effectiveDate);

        IList<InventoryTransaction> InspectJudge(InspectMaster inspectMaster, IList<InspectResult> inspectResultList);

        IList<InventoryTransaction> InspectJudge(InspectMaster inspectMaster, IList<InspectResult> inspectResultList, DateTime effectiveDate);

        IList<InventoryTransaction> InventoryPack(IList<InventoryPack> inventoryPackList, DateTime effectiveDate);

        IList<InventoryTransaction> InventoryUnPack(IList<InventoryUnPack> inventoryUnPackList);

        IList<InventoryTransaction> InventoryUnPack(IList<InventoryUnPack> inventoryUnPackList, DateTime effectiveDate);

        IList<InventoryTransaction> InventoryRePack(IList<InventoryRePack> inventoryRePackList);

        IList<InventoryTransaction> InventoryRePack(IList<InventoryRePack> inventoryRePackList, DateTime effectiveDate);

        /// <summary>
        /// Picking and lot settlement return nothing, unlike the other movements.
        /// </summary>
        void InventoryPick(IList<InventoryPick> inventoryPickList);

        void SettleLocaitonLotDetail(List<long> locationLotDetIdList);
    }
}
