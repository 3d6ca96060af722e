using System;
using System.Collections.Generic;
using com.Daldezo.Entity.BIL;
using com.Daldezo.Entity.VIEW;

namespace com.Daldezo.Service
{
    public interface IBillMgr
    {
        /// <summary>
        /// Settles planBill.CurrentActingQty (bill units) of the plan bill into a new acting bill.
        /// </summary>
        SettleBillTransaction SettleBill(PlanBill planBill, DateTime effectiveDate);

        /// <summary>
        /// Cancels the settlement of an acting bill; a second call gives the same void.
        /// </summary>
        SettleBillTransaction VoidSettleBill(int actingBill, DateTime effectiveDate);

        /// <summary>
        /// Moves the stock of consigned handling units onto the plan bill of the first of them.
        /// </summary>
        void MergePlanBill(IList<HuStatus> huStatusList);
    }
}
