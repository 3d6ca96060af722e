/*
 * Settles and unsettles plan bills through IGenericMgr. SettleBill stores an acting bill that
 * carries the plan bill's current acting quantity, location and handling unit, adds that quantity
 * to the plan bill's ActingQty and records a settlement transaction. VoidSettleBill reverses these
 * steps and records a negative transaction. MergePlanBill moves the planned quantity of consigned
 * handling units onto one plan bill, converting through base units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity.BIL;
using com.Daldezo.Entity.VIEW;

namespace com.Daldezo.Service.Impl
{
    public class BillMgrImpl : BaseMgr, IBillMgr
    {
        public IGenericMgr genericMgr { get; set; }

        public SettleBillTransaction SettleBill(PlanBill planBill, DateTime effectiveDate)
        {
            ActingBill actingBill = new ActingBill();
            actingBill.PlanBill = planBill.Id;
            actingBill.Party = planBill.Party;
            actingBill.BillAddress = planBill.BillAddress;
            actingBill.Item = planBill.Item;
            actingBill.Uom = planBill.Uom;
            actingBill.UnitQty = planBill.UnitQty;
            actingBill.Qty = planBill.CurrentActingQty;
            actingBill.Location = planBill.CurrentLocation;
            actingBill.HuId = planBill.CurrentHuId;
            actingBill.EffectiveDate = effectiveDate;
            genericMgr.Create(actingBill);

            planBill.ActingQty += planBill.CurrentActingQty;
            genericMgr.Update(planBill);

            // The acting bill is stored first because the transaction copies its Id. BillQty is in
            // base units, so Qty 3 at UnitQty 12 gives 36.
            return CreateSettleBillTransaction(actingBill, actingBill.Qty * actingBill.UnitQty, false, effectiveDate);
        }

        public SettleBillTransaction VoidSettleBill(int actingBillId, DateTime effectiveDate)
        {
            ActingBill actingBill = genericMgr.FindById<ActingBill>(actingBillId);
            // An acting bill that is already void returns its stored void transaction and leaves
            // all quantities alone, so a repeated call never subtracts twice. First throws if no
            // such transaction is found.
            if (actingBill.IsVoid)
            {
                return genericMgr.FindAll<SettleBillTransaction>("from SettleBillTransaction where ActingBill = ? and IsVoid = ?", new object[] { actingBillId, true }).First();
            }
            actingBill.IsVoid = true;
            genericMgr.Update(actingBill);

            PlanBill planBill = genericMgr.FindById<PlanBill>(actingBill.PlanBill);
            // ActingQty drops by the acting bill's Qty in bill units; for Qty 3 at UnitQty 12, the
            // transaction below records -36.
            planBill.ActingQty -= actingBill.Qty;
            genericMgr.Update(planBill);

            return CreateSettleBillTransaction(actingBill, -actingBill.Qty * actingBill.UnitQty, true, effectiveDate);
        }

        public void MergePlanBill(IList<HuStatus> huStatusList)
        {
            // The target is the plan bill of the first consigned unit that has a plan bill. First
            // throws when no unit qualifies.
            PlanBill target = genericMgr.FindById<PlanBill>(huStatusList.First(h => h.IsConsignment && h.PlanBill.HasValue).PlanBill.Value);
            foreach (HuStatus huStatus in huStatusList.Where(h => h.IsConsignment && h.PlanBill.HasValue && h.PlanBill.Value != target.Id))
            {
                PlanBill source = genericMgr.FindById<PlanBill>(huStatus.PlanBill.Value);
                // Quantities pass through base units. A unit of Qty 2 at UnitQty 5 is 10 base
                // units, which takes 1 from a source at UnitQty 10 and adds 5 to a target at
                // UnitQty 2.
                decimal baseQty = huStatus.Qty * huStatus.UnitQty;
                source.PlanQty -= baseQty / source.UnitQty;
                target.PlanQty += baseQty / target.UnitQty;
                genericMgr.Update(source);
                // Each moved unit's status in the caller's list now points at the target.
                huStatus.PlanBill = target.Id;
            }
            genericMgr.Update(target);
        }

        private SettleBillTransaction CreateSettleBillTransaction(ActingBill actingBill, decimal billQty, bool isVoid, DateTime effectiveDate)
        {
            SettleBillTransaction settleBillTransaction = new SettleBillTransaction();
            settleBillTransaction.ActingBill = actingBill.Id;
            settleBillTransaction.PlanBill = actingBill.PlanBill;
            settleBillTransaction.BillQty = billQty;
            settleBillTransaction.IsVoid = isVoid;
            settleBillTransaction.EffectiveDate = effectiveDate;
            genericMgr.Create(settleBillTransaction);
            return settleBillTransaction;
        }
    }
}
