/*
 * Expands one MRP receive plan into ship plans by choosing the item's outbound flow routes and
 * splitting the received quantity over them by MRP weight. Routes are looked for first at the
 * plan's source location, then at its extra source locations, then through the routes' extra
 * destinations. Each ship plan made is added to the shared bag and handed to CalNextReceivePlan
 * with the same iteration count, so the two methods recurse along the supply chain. When no
 * weighted route is found, a flowless procurement ship plan is added and an error is recorded on
 * the container instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Utility;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        #region 另存备份
        /// <summary>
        /// Receive plans of type Procurement or CustomerGoods produce nothing here; mrpShipPlanBag
        /// serves both as this method's output and as the bag passed down the recursion.
        /// </summary>
        private void CalNextShipPlan(MrpInContainer mrpInContainer, List<MrpShipPlan> mrpShipPlanBag,
                                                 MrpReceivePlan receivePlan, int iterateCount)
        {
            if (receivePlan.OrderType != OrderType.Procurement && receivePlan.OrderType != OrderType.CustomerGoods)
            {
                // A null lookup result becomes an empty list, so an item without routes falls
                // through to the no-route branch below.
                var flowDetails = mrpInContainer.MrpFlowDetailDic.ValueOrDefault(receivePlan.Item) ?? new List<MrpFlowDetail>();
                var flowDetailsRight = flowDetails.Where(p => p.LocationFrom == receivePlan.LocationFrom).ToList();
                if (flowDetailsRight.Count() == 0)
                {
                    //自制件第一级没有，找附属库位下的路线。
                    if (!string.IsNullOrWhiteSpace(receivePlan.ExtraLocationFrom))
                    {
                        // Extra source locations are '|'-separated; duplicates are dropped and
                        // they are tried in order, so the first location with any route wins and
                        // later ones are never looked at.
                        var locationFromSBag = receivePlan.ExtraLocationFrom.Split('|').Distinct();
                        foreach (var location in locationFromSBag)
                        {
                            flowDetailsRight = flowDetails.Where(p => p.LocationFrom == location).ToList();
                            if (flowDetailsRight.Count() > 0)
                            {
                                break;
                            }
                        }
                    }

                }

                if (flowDetailsRight.Count() == 0)
                {
                    //自制件扩展出库没匹配到，匹配系统级附属出库
                    var extraLocationToBag = flowDetails.Where(p => !string.IsNullOrWhiteSpace(p.ExtraLocationTo)).SelectMany(p => p.ExtraLocationTo.Split('|')).Distinct();
                    // Candidates are gathered from the ExtraLocationTo of every route of the item,
                    // whatever its source location, and the loop stops at the first one that
                    // yields routes.
                    foreach (var location in extraLocationToBag)
                    {
                        // 路线采用扩展入库
                        flowDetailsRight = flowDetails.Where(p => !string.IsNullOrWhiteSpace(p.ExtraLocationTo) && p.ExtraLocationTo.Split('|').Contains(location) && p.LocationFrom == receivePlan.LocationFrom).ToList();
                        if (flowDetailsRight.Count() > 0)
                        {
                            break;
                        }
                    }
                }

                // Keeps only the first route per LocationFrom and LocationTo pair, so a lane
                // served by several flows is planned once and its weight is counted once in the
                // total.
                flowDetailsRight = flowDetailsRight.GroupBy(p => new { p.LocationFrom, p.LocationTo }).Select(p => p.First()).ToList();


                // Routes that carry no MRP weight are no MRP routes.
                var totalWeight = flowDetailsRight.Sum(p => p.MrpWeight);
                // When the total is positive every remaining route gets a plan, including
                // zero-weight routes, which receive a quantity of zero.
                if (totalWeight > 0)
                {
                    for (int i = 0; i < flowDetailsRight.Count(); i++)
                    {
                        var flowDetail = flowDetailsRight.ElementAt(i);
                        var mrpShipPlan = new MrpShipPlan();
                        mrpShipPlan.Flow = flowDetail.Flow;
                        mrpShipPlan.OrderType = flowDetail.Type;
                        mrpShipPlan.Item = flowDetail.Item;
                        // For SubContract and ScheduleLine receipts the start is moved back by the
                        // route's lead time in hours, e.g. a receipt at 10:00 with a lead time of
                        // 4 starts at 06:00; other types start at the receive time.
                        if (receivePlan.OrderType == OrderType.Procurement || receivePlan.OrderType == OrderType.SubContract
                            || receivePlan.OrderType == OrderType.CustomerGoods || receivePlan.OrderType == OrderType.ScheduleLine)
                        {
                            mrpShipPlan.StartTime = receivePlan.ReceiveTime.AddHours(-flowDetail.LeadTime);
                        }
                        else
                        {
                            mrpShipPlan.StartTime = receivePlan.ReceiveTime;
                        }
                        // The window stays at the receive time, so the lead time only opens a gap
                        // between start and window.
                        mrpShipPlan.WindowTime = receivePlan.ReceiveTime;
                        mrpShipPlan.LocationFrom = flowDetail.LocationFrom;
                        mrpShipPlan.LocationTo = flowDetail.LocationTo;
                        mrpShipPlan.SourceType = receivePlan.SourceType;
                        mrpShipPlan.SourceId = receivePlan.SourceId;
                        // Quantity is split by weight share: with weights 3 and 1 and a receipt of
                        // 100, the ship plans get 75 and 25.
                        mrpShipPlan.Qty = receivePlan.Qty * flowDetail.MrpWeight / totalWeight;
                        mrpShipPlan.Bom = receivePlan.Bom;
                        mrpShipPlan.SourceParty = receivePlan.SourceParty;
                        mrpShipPlan.SourceFlow = receivePlan.SourceFlow;
                        mrpShipPlan.ParentItem = receivePlan.ParentItem;
                        mrpShipPlan.MrpFlowDetail = flowDetail;
                        mrpShipPlanBag.Add(mrpShipPlan);
                        // The new ship plan becomes the demand that CalNextReceivePlan expands
                        // further; iterateCount is passed on unchanged.
                        CalNextReceivePlan(mrpInContainer, mrpShipPlanBag, mrpShipPlan, iterateCount);
                    }
                }
                else
                {
                    if (receivePlan.OrderType != OrderType.Procurement && receivePlan.OrderType != OrderType.CustomerGoods)
                    {
                        // Fallback plan with no flow and no BOM, typed as Procurement and carrying
                        // the full quantity; it is not passed to CalNextReceivePlan, so expansion
                        // ends here.
                        var mrpShipPlan = new MrpShipPlan();
                        mrpShipPlan.Flow = null;
                        mrpShipPlan.OrderType = OrderType.Procurement;
                        mrpShipPlan.Item = receivePlan.Item;
                        mrpShipPlan.StartTime = receivePlan.ReceiveTime;
                        mrpShipPlan.WindowTime = receivePlan.ReceiveTime;
                        mrpShipPlan.LocationFrom = receivePlan.LocationFrom;
                        mrpShipPlan.SourceType = receivePlan.SourceType;
                        mrpShipPlan.SourceId = receivePlan.SourceId;
                        mrpShipPlan.Qty = receivePlan.Qty;
                        mrpShipPlan.Bom = null;
                        mrpShipPlan.SourceParty = receivePlan.SourceParty;
                        mrpShipPlan.SourceFlow = receivePlan.SourceFlow;
                        mrpShipPlan.ParentItem = receivePlan.ParentItem;
                        // The error is recorded on the container rather than thrown, so this
                        // method still adds the fallback plan and returns normally.
                        mrpInContainer.BusinessException.AddMessage(new Message(MessageType.Error,
                              string.Format("没有找到物料{0}在库位{1}的后继路线,需求类型{2}",
                              receivePlan.Item, receivePlan.LocationFrom, receivePlan.SourceType.ToString())));
                        mrpShipPlanBag.Add(mrpShipPlan);
                    }
                }
            }
        }
        #endregion
    }
}
