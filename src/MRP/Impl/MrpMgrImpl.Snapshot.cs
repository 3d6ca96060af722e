/*
 * Builds the route, stock-balance and production-line exception parts of an MRP snapshot for one
 * snapTime. GetMrpFlowDetails reads the routes valid at snapTime, stores them as MrpFlowDetail
 * rows and returns the same list. GetInventoryBalance takes that list to give each snapshot stock
 * row the safe and max stock of a route delivering there. GenProdLineExInstance works alone: it
 * reads the exception instances that already exist from the current day, week and month onward,
 * and hands them per date type to its overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.SCM;
using com.Daldezo.Utility;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        /// <summary>
        /// Takes the routes of the active flows whose details are valid at snapTime into the
        /// snapshot and saves them: a detail's own locations win over its flow's, the lead time
        /// comes from the flow strategy.
        /// </summary>
        private IList<MrpFlowDetail> GetMrpFlowDetails(DateTime snapTime)
        {
            // The validity window is open where a date is null, and its start is inclusive and its
            // end exclusive: a detail with EndDate equal to snapTime is left out, while one
            // starting at snapTime is taken. Each row holds the detail at [0] and its master at
            // [1].
            IList<object[]> flowDetails = genericMgr.FindAll<object[]>("select d, m from FlowDetail as d, FlowMaster as m where d.Flow = m.Code and m.IsActive = ? and (d.StartDate is null or d.StartDate <= ?) and (d.EndDate is null or d.EndDate > ?)",
                new object[] { true, snapTime, snapTime });
            // FlowStrategy is keyed by Flow (see Mappings.SCM), so each flow has at most one
            // strategy and ToDictionary meets no duplicate key.
            Dictionary<string, decimal> leadTimeDic = genericMgr.FindAll<com.Daldezo.Entity.SCM.FlowStrategy>().ToDictionary(s => s.Flow, s => s.LeadTime);

            List<MrpFlowDetail> mrpFlowDetails = new List<MrpFlowDetail>();
            foreach (object[] flowDetail in flowDetails)
            {
                FlowDetail d = (FlowDetail)flowDetail[0];
                FlowMaster m = (FlowMaster)flowDetail[1];
                mrpFlowDetails.Add(new MrpFlowDetail
                {
                    SnapTime = snapTime,
                    Flow = m.Code,
                    Type = m.Type,
                    ResourceGroup = m.ResourceGroup,
                    PartyFrom = m.PartyFrom,
                    Item = d.Item,
                    LocationFrom = d.LocationFrom ?? m.LocationFrom,
                    LocationTo = d.LocationTo ?? m.LocationTo,
                    ExtraLocationTo = m.ExtraLocationTo,
                    Machine = d.Machine,
                    Bom = d.Bom,
                    MrpWeight = (double)d.MrpWeight,
                    MrpPriority = d.MrpPriority,
                    BatchSize = (double)d.BatchSize,
                    LeadTime = (double)leadTimeDic.ValueOrDefault(m.Code),
                    HaltTime = (double)m.HaltTime,
                    TrialTime = (double)m.TrialTime,
                    StartDate = d.StartDate ?? DateTime.MinValue,
                    EndDate = d.EndDate ?? DateTime.MaxValue,
                    UnitCount = (double)d.UnitCount,
                    SafeStock = (double)d.SafeStock,
                    MaxStock = (double)d.MaxStock,
                    Sequence = d.Sequence
                });
            }
            // The routes are stored before they are returned, so the snapshot tables hold exactly
            // the list the caller goes on to use.
            genericMgr.BulkInsert(mrpFlowDetails);
            return mrpFlowDetails;
        }

        /// <summary>
        /// The stock of the snapshot per item and location, with the safe and max stock of the
        /// first route that delivers the item to that location.
        /// </summary>
        private IList<InventoryBalance> GetInventoryBalance(DateTime snapTime, IList<MrpFlowDetail> mrpFlowDetails)
        {
            IList<InventoryBalance> inventoryBalances = SnapLocationDetail(snapTime);
            foreach (InventoryBalance inventoryBalance in inventoryBalances)
            {
                // When several routes deliver the item to this location, the earliest in
                // mrpFlowDetails wins. Rows with no such route keep the SafeStock and MaxStock
                // that SnapLocationDetail gave them.
                MrpFlowDetail mrpFlowDetail = mrpFlowDetails.FirstOrDefault(f => f.Item == inventoryBalance.Item && f.LocationTo == inventoryBalance.Location);
                if (mrpFlowDetail != null)
                {
                    inventoryBalance.SafeStock = mrpFlowDetail.SafeStock;
                    inventoryBalance.MaxStock = mrpFlowDetail.MaxStock;
                }
            }
            return inventoryBalances;
        }

        /// <summary>
        /// Builds the production-line exception instances by month, week and day from the
        /// current period onward, as GenMachineInstance does for machines.
        /// </summary>
        private void GenProdLineExInstance(DateTime snapTime)
        {
            // Day and month indexes are compared as text, so "yyyy-MM-dd" and "yyyy-MM" order like
            // the dates they stand for.
            IList<ProdLineExInstance> oldProdLineExInstanceList = genericMgr.FindAll<ProdLineExInstance>("from ProdLineExInstance where (DateType=? and DateIndex>=? ) or (DateType=? and DateIndex>=? ) or (DateType=? and DateIndex>=? ) ",
                new object[] { TimeUnit.Day, snapTime.ToString("yyyy-MM-dd"), TimeUnit.Week, DateTimeHelper.GetWeekOfYear(snapTime), TimeUnit.Month, snapTime.ToString("yyyy-MM") });
            // Grouped by date type, so each pass of the loop below sees only the existing
            // instances of its own kind.
            Dictionary<TimeUnit, List<ProdLineExInstance>> dicOldPLEI = oldProdLineExInstanceList.GroupBy(p => p.DateType).ToDictionary(k => k.Key, g => g.ToList());
            IList<ProdLineEx> prodLineExList = genericMgr.FindAll<ProdLineEx>();

            List<ProdLineExInstance> newProdLineExInstanceList = new List<ProdLineExInstance>();
            // Month first, then week, then day. Each pass gets the full ProdLineEx list and its
            // own group of old instances, which may be missing for a date type with none.
            foreach (TimeUnit dateType in new[] { TimeUnit.Month, TimeUnit.Week, TimeUnit.Day })
            {
                newProdLineExInstanceList.AddRange(GenProdLineExInstance(snapTime, dicOldPLEI.ValueOrDefault(dateType), prodLineExList, dateType));
            }
            // Only what the overload returns is inserted; the old instances read above are passed
            // to it and are not deleted here.
            genericMgr.BulkInsert(newProdLineExInstanceList);
        }
    }
}
