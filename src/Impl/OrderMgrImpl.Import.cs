/*
 * Turns the rows of the first worksheet of an .xls workbook into transfer and procurement orders,
 * and adds helpers for handling-unit transfers, permission-checked order lookup and routing
 * operations. Each import method reads data rows in a fixed column layout and stops at the first
 * row that the validity check rejects. It builds OrderDetail objects in memory and only afterwards
 * resolves flows, regions and locations. Finished OrderMaster objects go to CreateOrder. The
 * region-to-region import passes its collected lines to CreateFreeTransferOrderMaster, which
 * callers can also use directly with a prepared list. The public creating methods carry a Requires
 * transaction, so they join the caller's transaction or start one.
 */
namespace com.Daldezo.Service.Impl
{
    #region System
    using System;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    #endregion

    using com.Daldezo.Entity.Exception;
    using com.Daldezo.Entity.ORD;
    using com.Daldezo.Entity.SCM;

    using com.Daldezo.Entity.PRD;
    using com.Daldezo.Entity.MD;
    using com.Daldezo.Entity.VIEW;
    using com.Daldezo.Utility;
    using NPOI.HSSF.UserModel;
    using NPOI.SS.UserModel;

    using Castle.Services.Transaction;

    public partial class OrderMgrImpl : BaseMgr, IOrderMgr
    {
        #region custom

        /// <summary>
        /// Builds emergency transfer orders from a sheet that gives item, unit, destination
        /// location, quantity and window time on each row. Rows are collected first and then
        /// grouped by destination. For each row, the first qualifying transfer flow line for that
        /// item and location decides which order it joins, with one order per flow and party pair.
        /// Returns two strings: index 0 holds the created order numbers and index 1 the item codes
        /// that found no flow line, each comma-separated.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public string[] CreateEmTransferOrderFromXls(Stream inputStream)
        {
            #region 变量
            //生成路线id集合
            string successOrderNoList = string.Empty;
            //生成路线失败路线编号
            string errorFlowCodeFromList = string.Empty;
            // A zero-length stream is rejected before NPOI is asked to parse it.
            if (inputStream.Length == 0)
            {
                throw new BusinessException("Import.Stream.Empty");
            }
            HSSFWorkbook hssfworkbook = new HSSFWorkbook(inputStream);
            ISheet sheet = hssfworkbook.GetSheetAt(0);
            //遍历的准备
            IEnumerator rows = sheet.GetRowEnumerator();
            // The enumerator is passed through JumpRows with 11 before the loop, so the loop reads
            // from wherever that leaves it.
            ImportHelper.JumpRows(rows, 11);
            //定义单元格右边Index
            int itemCodeIndex = 1;
            //定义单元格右边Index
            int uomIndex = 3;
            //定义单元格右边Index
            int locationToIndex = 4;
            //定义单元格右边Index
            int orderedQtyIndex = 5;
            //定义单元格右边Index
            int windowTimeIndex = 6;
            IList<OrderDetail> orderDetailList = new List<OrderDetail>();
            #endregion
            while (rows.MoveNext())
            {
                #region 基础数据
                HSSFRow row = (HSSFRow)rows.Current;
                //检验是否是有意义的行
                if (!ImportHelper.CheckValidDataRow(row, 1, 9))
                {
                    // Reading ends at the first row the check rejects, so data below a gap row is
                    // ignored.
                    break; //当整行为空时跳出循环
                }
                //定义变量
                string itemCode = string.Empty;
                decimal orderedQty = 0;
                string uom = string.Empty;
                string locationTo = string.Empty;
                // The default of now is overwritten from the cell; an unreadable cell goes to
                // ThrowCommonError instead.
                DateTime windowTime = DateTime.Now;
                #endregion
                #region 物料代码
                itemCode = ImportHelper.GetCellStringValue(row.GetCell(itemCodeIndex));
                if (itemCode == null || itemCode.Trim() == string.Empty)
                {
                    ImportHelper.ThrowCommonError(row.RowNum, itemCodeIndex, row.GetCell(itemCodeIndex));
                }
                #endregion
                #region 单位
                uom = row.GetCell(uomIndex) != null ? row.GetCell(uomIndex).StringCellValue : string.Empty;
                if (uom == null || uom.Trim() == string.Empty)
                {
                    // NPOI row numbers are zero-based, so adding 1 reports the row a user sees in
                    // Excel, while the column is reported as its zero-based index (3 here).
                    throw new BusinessException("Import.Read.Error.Empty", (row.RowNum + 1).ToString(), uomIndex.ToString());
                }
                #endregion
                locationTo = row.GetCell(locationToIndex) != null ? row.GetCell(locationToIndex).StringCellValue : string.Empty;
                if (locationTo == null || locationTo.Trim() == string.Empty)
                {
                    throw new BusinessException("Import.Read.Error.Empty", (row.RowNum + 1).ToString(), locationToIndex.ToString());
                }
                #region 需求时间
                try
                {
                    // A missing cell raises a null reference and a non-date cell fails the read;
                    // the catch routes both to ThrowCommonError with the row and column.
                    windowTime = row.GetCell(windowTimeIndex).DateCellValue;
                }
                catch
                {
                    ImportHelper.ThrowCommonError(row.RowNum, windowTimeIndex, row.GetCell(windowTimeIndex));
                }
                #endregion
                #region 需求数量
                try
                {
                    // NumericCellValue is a double and is converted to decimal, e.g. 12.5 becomes
                    // 12.5m.
                    orderedQty = Convert.ToDecimal(row.GetCell(orderedQtyIndex).NumericCellValue);
                }
                catch
                {
                    ImportHelper.ThrowCommonError(row.RowNum, orderedQtyIndex, row.GetCell(orderedQtyIndex));
                }
                #endregion
                OrderDetail orderDetail = new OrderDetail()
                {
                    LocationTo = locationTo,
                    Item = itemCode,
                    Uom = uom,
                    OrderedQty = orderedQty,
                    WindowTime = windowTime
                };
                orderDetailList.Add(orderDetail);
            }

            //生成并发布移库单
            IList<OrderMaster> orderList = new List<OrderMaster>();
            // Each distinct destination runs one flow query, rather than one query per row.
            List<string> locationList = orderDetailList.Select(b => b.LocationTo).Distinct().ToList();
            foreach (var location in locationList)
            {
                //移库路线查询所有的路线明细
                IList<FlowDetail> flowDetailList = genericMgr.FindAll<FlowDetail>("from FlowDetail as d where exists (select 1 from FlowMaster as f where f.Code = d.Flow and f.Type = ? and f.IsActive = ? and f.FlowStrategy not in (?,?) and (d.LocationTo = ? or (d.LocationTo is null and f.LocationTo = ?)))",
                    new object[] { CodeMaster.OrderType.Transfer, true, CodeMaster.FlowStrategy.KB, CodeMaster.FlowStrategy.KBS, location, location });
                // In the query above, a line qualifies when its own LocationTo is this location,
                // or when it has none and its active transfer flow's header LocationTo is; flows
                // with the KB or KBS strategy are excluded.
                var gwDetailList = orderDetailList.Where(p => p.LocationTo == location).ToList();
                foreach (var od in gwDetailList)
                {
                    // When several qualifying lines carry the item, the first one returned decides
                    // the flow and therefore the order.
                    FlowDetail flowDetail = flowDetailList.Where(p => p.Item == od.Item).ToList().FirstOrDefault();
                    if (flowDetail != null)
                    {
                        FlowMaster transferFlow = genericMgr.FindById<FlowMaster>(flowDetail.Flow);
                        // The strategy is fetched by the flow code, and its EmergencyLeadTime sets
                        // the start time below.
                        FlowStrategy flowStrategy = genericMgr.FindById<FlowStrategy>(transferFlow.Code);
                        // Orders are keyed by flow code, party from and party to. A new order is
                        // added only when none matches, so at most one can match and
                        // SingleOrDefault returns it.
                        OrderMaster transferOrderMaster = orderList.Where(p => p.Flow == transferFlow.Code && p.PartyTo == transferFlow.PartyTo && p.PartyFrom == transferFlow.PartyFrom).ToList().SingleOrDefault();
                        if (transferOrderMaster == null)
                        {
                            // The first row that reaches a flow creates its order and fixes the
                            // window time; later rows for the same flow reuse that order
                            // unchanged.
                            transferOrderMaster = TransferFlow2Order(transferFlow, null);
                            transferOrderMaster.WindowTime = od.WindowTime.HasValue ? od.WindowTime.Value : DateTime.Now;
                            //按工作日历倒推开始时间
                            IList<WorkingCalendarView> workingCalendarViewList = workingCalendarMgr.GetWorkingCalendarViewList(transferOrderMaster.PartyFrom, transferOrderMaster.Flow, transferOrderMaster.WindowTime.Add(TimeSpan.FromDays(-7)), transferOrderMaster.WindowTime);
                            // The start time is worked back from the window time by the emergency
                            // lead time, counted in hours, over that calendar for the flow's
                            // source party.
                            transferOrderMaster.StartTime = workingCalendarMgr.GetStartTimeAtWorkingDate(transferOrderMaster.WindowTime, (double)flowStrategy.EmergencyLeadTime, CodeMaster.TimeUnit.Hour, transferFlow.PartyFrom, transferFlow.Code, workingCalendarViewList);
                            transferOrderMaster.IsAutoRelease = true;
                            // Lines are appended to OrderDetails below, so a null list is replaced
                            // by an empty one first.
                            if (transferOrderMaster.OrderDetails == null)
                            {
                                transferOrderMaster.OrderDetails = new List<OrderDetail>();
                            }
                            orderList.Add(transferOrderMaster);
                        }
                        //需求可能会传过来与路线不对应的UOM,这里做处理201504221247
                        OrderDetail newOrderDetail = AutoMapper.Mapper.Map<OrderDetail, OrderDetail>(transferOrderMaster.OrderDetails.Where(p => p.Item == od.Item).First());
                        if (newOrderDetail.Uom != od.Uom)
                        {
                            // UnitQty is what ConvertItemUomQty returns for 1 of the line's unit
                            // against the sheet unit, and the sheet quantity is divided by it; if
                            // it returns 12 and the sheet asks for 36, the line orders 3.
                            newOrderDetail.UnitQty = itemMgr.ConvertItemUomQty(od.Item, newOrderDetail.Uom, 1, od.Uom);
                            newOrderDetail.OrderedQty = od.OrderedQty / newOrderDetail.UnitQty;
                        }
                        else
                        {
                            // When the units are the same, the factor is 1 and the sheet quantity
                            // is used as is.
                            newOrderDetail.UnitQty = 1;
                            newOrderDetail.OrderedQty = od.OrderedQty;
                        }
                        transferOrderMaster.OrderDetails.Add(newOrderDetail);
                    }
                    else
                    {
                        // Rows without a qualifying line create nothing; their item codes are
                        // appended once per row, so a code can repeat.
                        errorFlowCodeFromList += string.IsNullOrEmpty(errorFlowCodeFromList) ? od.Item : "," + od.Item;
                    }
                }
            }
            // Orders are created only after every row has been read and placed, so a row that
            // throws while being read stops the import before any CreateOrder call.
            foreach (OrderMaster o in orderList)
            {
                CreateOrder(o);
                // The order number is read after CreateOrder, which is where it gets assigned.
                successOrderNoList += string.IsNullOrEmpty(successOrderNoList) ? o.OrderNo : "," + o.OrderNo;
            }
            return new string[] { successOrderNoList, errorFlowCodeFromList };
        }

        /// <summary>
        /// Builds one free transfer order between two regions from a sheet of item, unit, source
        /// location, destination location and quantity. Each location must exist and belong to the
        /// matching region. The collected lines go to CreateFreeTransferOrderMaster, and the new
        /// order number is returned.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public string CreateTransferOrderFromXls(Stream inputStream, string regionFromCode, string regionToCode, DateTime effectiveDate)
        {
            #region 变量
            if (inputStream.Length == 0)
            {
                throw new BusinessException("Import.Stream.Empty");
            }
            HSSFWorkbook hssfworkbook = new HSSFWorkbook(inputStream);
            ISheet sheet = hssfworkbook.GetSheetAt(0);
            //遍历的准备
            IEnumerator rows = sheet.GetRowEnumerator();
            ImportHelper.JumpRows(rows, 11);
            //定义单元格右边Index
            int itemCodeIndex = 1;
            //定义单元格右边Index
            int uomIndex = 3;
            //定义单元格右边Index
            int locationFromIndex = 4;
            //定义单元格右边Index
            int locationToIndex = 5;
            //定义单元格右边Index
            int orderQtyIndex = 6;

            // An empty destination region falls back to the source region, so a move within one
            // region needs only the source code.
            if (string.IsNullOrEmpty(regionToCode))
            {
                regionToCode = regionFromCode;
            }
            IList<OrderDetail> orderDetailList = new List<OrderDetail>();
            #endregion
            while (rows.MoveNext())
            {
                #region 基础数据
                HSSFRow row = (HSSFRow)rows.Current;
                //检验是否是有意义的行
                if (!ImportHelper.CheckValidDataRow(row, 1, 9))
                {
                    break; //当整行为空时跳出循环
                }
                //定义变量
                String itemCode = string.Empty;
                decimal qty = 0;
                string uom = string.Empty;
                string locationFrom = string.Empty;
                string locationTo = string.Empty;
                #endregion
                #region 物料代码
                itemCode = ImportHelper.GetCellStringValue(row.GetCell(itemCodeIndex));
                if (itemCode == null || itemCode.Trim() == string.Empty)
                {
                    ImportHelper.ThrowCommonError(row.RowNum, itemCodeIndex, row.GetCell(itemCodeIndex));
                }
                #endregion
                #region 单位
                uom = row.GetCell(uomIndex) != null ? row.GetCell(uomIndex).StringCellValue : string.Empty;
                if (uom == null || uom.Trim() == string.Empty)
                {
                    throw new BusinessException("Import.Read.Error.Empty", (row.RowNum + 1).ToString(), uomIndex.ToString());
                }
                #endregion
                #region 来源库位
                locationFrom = row.GetCell(locationFromIndex) != null ? row.GetCell(locationFromIndex).StringCellValue : string.Empty;
                // Unlike the unit check, this only rejects null or empty text, so a value of
                // spaces passes here and then fails the location lookup.
                if (string.IsNullOrEmpty(locationFrom))
                {
                    throw new BusinessException("Import.Read.Error.Empty", (row.RowNum + 1).ToString(), locationFromIndex.ToString());
                }

                //库位必须是对应的来源区域
                IList<Location> locationFromList = genericMgr.FindAll<Location>("select l from Location as l where l.Code=?", locationFrom);
                if (locationFromList != null && locationFromList.Count > 0)
                {
                    if (locationFromList[0].Region != regionFromCode)
                    {
                        throw new BusinessException("指定区域不存在此库位" + locationFrom + "（第{0}行第{1}列）", (row.RowNum + 1).ToString(), locationFromIndex.ToString());
                    }
                }
                else
                {
                    throw new BusinessException("指定区域不存在此库位" + locationFrom + "（第{0}行第{1}列）", (row.RowNum + 1).ToString(), locationFromIndex.ToString());
                }
                #endregion
                #region 目的库位
                locationTo = row.GetCell(locationToIndex) != null ? row.GetCell(locationToIndex).StringCellValue : string.Empty;
                if (string.IsNullOrEmpty(locationTo))
                {
                    throw new BusinessException("Import.Read.Error.Empty", (row.RowNum + 1).ToString(), locationToIndex.ToString());
                }

                //库位必须是对应的目的区域
                IList<Location> locationToList = genericMgr.FindAll<Location>("select l from Location as l where l.Code=?", locationTo);
                if (locationToList != null && locationToList.Count > 0)
                {
                    if (locationToList[0].Region != regionToCode)
                    {
                        throw new BusinessException("指定区域不存在此库位" + locationTo + "（第{0}行第{1}列）", (row.RowNum + 1).ToString(), locationToIndex.ToString());
                    }
                }
                else
                {
                    throw new BusinessException("指定区域不存在此库位" + locationTo + "（第{0}行第{1}列）", (row.RowNum + 1).ToString(), locationToIndex.ToString());
                }
                #endregion
                #region 订单数量
                try
                {
                    qty = Convert.ToDecimal(row.GetCell(orderQtyIndex).NumericCellValue);
                }
                catch
                {
                    // An unreadable quantity cell goes to the row and column error helper.
                    ImportHelper.ThrowCommonError(row.RowNum, orderQtyIndex, row.GetCell(orderQtyIndex));
                }
                #endregion
                OrderDetail orderDetail = new OrderDetail()
                {
                    LocationFrom = locationFrom,
                    LocationTo = locationTo,
                    Item = itemCode,
                    Uom = uom,
                    OrderedQty = qty
                };
                orderDetailList.Add(orderDetail);
            }

            // The region checks are done at this point; filling the header and converting units
            // happen in the called method.
            return CreateFreeTransferOrderMaster(regionFromCode, regionToCode, orderDetailList, effectiveDate);
        }

        /// <summary>
        /// Builds and creates one transfer order from prepared lines. The header's source and
        /// destination locations come from the first line only. Each line is then completed from
        /// item and location master data, and the order number set by CreateOrder is returned.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public string CreateFreeTransferOrderMaster(string regionFromCode, string regionToCode, IList<OrderDetail> orderDetailList, DateTime effectiveDate)
        {
            // An empty or null list is rejected before any lookup runs.
            if (orderDetailList == null || orderDetailList.Count == 0)
            {
                throw new BusinessException("移库明细不能为空");
            }
            OrderMaster orderMaster = new OrderMaster();
            // The two regions become the order's party from and party to, with their names copied
            // over.
            Region regionFrom = this.genericMgr.FindById<Region>(regionFromCode);
            Region regionTo = this.genericMgr.FindById<Region>(regionToCode);
            Location locationFrom = this.genericMgr.FindById<Location>(orderDetailList[0].LocationFrom);
            Location locationTo = this.genericMgr.FindById<Location>(orderDetailList[0].LocationTo);
            orderMaster.LocationFrom = locationFrom.Code;
            // Neither shipping nor receiving on this order asks for handling-unit scans.
            orderMaster.IsShipScanHu = false;
            orderMaster.IsReceiveScanHu = false;
            orderMaster.LocationFromName = locationFrom.Name;
            orderMaster.LocationTo = locationTo.Code;

            orderMaster.LocationToName = locationTo.Name;
            orderMaster.PartyFrom = regionFrom.Code;
            orderMaster.PartyFromName = regionFrom.Name;
            orderMaster.PartyTo = regionTo.Code;
            orderMaster.PartyToName = regionTo.Name;
            orderMaster.Type = CodeMaster.OrderType.Transfer;
            // Start and window time are both now, while the effective date comes from the caller.
            orderMaster.StartTime = DateTime.Now;
            orderMaster.WindowTime = DateTime.Now;
            orderMaster.EffectiveDate = effectiveDate;
            orderMaster.IsQuick = true;
            foreach (var orderDetail in orderDetailList)
            {
                // Each line looks up its item and both locations again, even when they match the
                // header's.
                Item item = this.genericMgr.FindById<Item>(orderDetail.Item);
                Location location = this.genericMgr.FindById<Location>(orderDetail.LocationFrom);
                Location locationTemp = this.genericMgr.FindById<Location>(orderDetail.LocationTo);
                // The sheet unit is replaced by the item's base unit, the quantity converted to it.
                orderDetail.OrderedQty = itemMgr.ConvertItemUomQty(orderDetail.Item, orderDetail.Uom, orderDetail.OrderedQty, item.Uom);
                orderDetail.Uom = item.Uom;
                orderDetail.ItemDescription = item.Description;
                orderDetail.ReferenceItemCode = item.ReferenceCode;
                orderDetail.LocationFromName = location.Name;
                orderDetail.LocationToName = locationTemp.Name;
                // The pack size is taken from the item master, whatever the sheet held.
                orderDetail.UnitCount = item.UnitCount;
            }
            // The caller's line objects are changed in place and become the order's lines.
            orderMaster.OrderDetails = orderDetailList;
            CreateOrder(orderMaster);
            return orderMaster.OrderNo;
        }

        /// <summary>
        /// Builds one procurement order on a given flow from a sheet of sequence, item, quantity,
        /// unit, unit count and an optional destination. Each row either copies a matching flow
        /// line or, when the flow allows it, becomes a new line built from item master data. The
        /// lines are added to the flow object, which is then turned into the order with the
        /// caller's reference numbers, times and priority.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public string CreateProcurementOrderFromXls(Stream inputStream, string flowCode, string extOrderNo, string refOrderNo, DateTime startTime, DateTime windowTime, CodeMaster.OrderPriority priority)
        {
            #region 变量
            if (inputStream.Length == 0)
            {
                throw new BusinessException("Import.Stream.Empty");
            }
            HSSFWorkbook hssfworkbook = new HSSFWorkbook(inputStream);
            ISheet sheet = hssfworkbook.GetSheetAt(0);
            //遍历的准备
            IEnumerator rows = sheet.GetRowEnumerator();
            // JumpRows is given 1 here, unlike the transfer imports.
            ImportHelper.JumpRows(rows, 1);

            // The columns are zero-based, so A holds the sequence, B the item, D the quantity, E
            // the unit, F the unit count and G the destination; column C is never read.
            int sequenceIndex = 0;
            int itemCodeIndex = 1;
            int qtyIndex = 3;
            int uomIndex = 4;
            int unitIndex = 5;
            int locationToCodeIndex = 6;

            FlowMaster flow = genericMgr.FindById<FlowMaster>(flowCode);
            IList<FlowDetail> flowDetailList = flowMgr.GetFlowDetailList(flowCode, false, true);

            #endregion
            while (rows.MoveNext())
            {
                #region 检查行

                HSSFRow row = (HSSFRow)rows.Current;
                //检验是否是有意义的行
                if (!ImportHelper.CheckValidDataRow(row, 1, 9))
                {
                    break; //当整行为空时跳出循环
                }
                #endregion

                #region 赋值
                int sequece = 0;
                string itemCode = string.Empty;
                decimal orderQty = 0;
                string uom = string.Empty;
                decimal unitCount = 0;
                Location locationTo = null;
                
                // The sequence is optional; a blank or unreadable cell becomes 0, which later
                // leaves the line's own sequence in place.
                try
                {
                    sequece = Convert.ToInt32(row.GetCell(sequenceIndex).NumericCellValue);
                }
                catch //没有的话包容可以等于0
                {
                    sequece = 0;
                }
                itemCode = ImportHelper.GetCellStringValue(row.GetCell(itemCodeIndex));
                if (string.IsNullOrWhiteSpace(itemCode))
                { 
                    ImportHelper.ThrowCommonError(row.RowNum, itemCodeIndex, row.GetCell(itemCodeIndex));
                }
                try
                {
                    orderQty = Convert.ToDecimal(row.GetCell(qtyIndex).NumericCellValue);
                }
                catch
                {
                    ImportHelper.ThrowCommonError(row.RowNum, qtyIndex, row.GetCell(qtyIndex));
                }
                // An empty unit is allowed here; new lines then take the item's base unit.
                uom = ImportHelper.GetCellStringValue(row.GetCell(uomIndex));
                try
                {
                    // An unreadable unit count becomes 0, which makes new lines take the item's
                    // unit count.
                    unitCount = Convert.ToDecimal(row.GetCell(unitIndex).NumericCellValue);
                }
                catch
                {
                    unitCount = 0;
                }
                string locationToCode = ImportHelper.GetCellStringValue(row.GetCell(locationToCodeIndex));
                // A given destination must belong to the flow's PartyTo region; without one, the
                // row matches a line for any destination.
                if (!string.IsNullOrWhiteSpace(locationToCode))
                {
                    locationTo = genericMgr.FindById<Location>(locationToCode);
                    if (locationTo.Region != flow.PartyTo)
                    {
                        throw new BusinessException("库位{0}不在区域{1}下", new string[] { locationTo.Code, flow.PartyTo });
                    }
                }
                #endregion

                // A line matches on the item, and on the destination when one is given; the first
                // match wins.
                FlowDetail flowDetail = flowDetailList.Where(det => det.Item == itemCode
                    && (string.IsNullOrWhiteSpace(locationToCode) || det.LocationTo == locationToCode)).FirstOrDefault();

                if (flowDetail == null)
                {
                    //如果允许创建明细则创建
                    if (flow.IsManualCreateDetail)
                    {
                        flowDetail = new FlowDetail();
                        Item item = genericMgr.FindById<Item>(itemCode);
                        flowDetail.OrderQty = orderQty;
                        flowDetail.BaseUom = item.Uom;
                        flowDetail.Item = itemCode;
                        // Only a positive sequence is stored, so 0 from a blank cell leaves the
                        // line without one.
                        if (sequece > 0)
                        {
                            flowDetail.ExternalSequence = sequece;
                        }
                        if (!string.IsNullOrWhiteSpace(uom))
                        {
                            flowDetail.Uom = uom;
                        }
                        else
                        {
                            flowDetail.Uom = item.Uom;
                        }
                        if (unitCount > 0)
                        {
                            flowDetail.UnitCount = unitCount;
                        }
                        else
                        {
                            flowDetail.UnitCount = item.UnitCount;
                        }   
                        
                        // With no destination on the row, the new line uses the flow header's
                        // destination.
                        if (locationTo == null)
                        {
                            flowDetail.LocationTo = flow.LocationTo;
                        }
                        else
                        {
                            flowDetail.LocationTo = locationTo.Code;
                        }
                    }
                    else
                    {
                        throw new BusinessException("没有找到匹配的物流路线明细", new string[] { itemCode, uom, unitCount.ToString() });
                    }
                }
                else
                {
                    // Each row takes its own copy of the existing flow line, so a repeated item
                    // keeps each row's quantity.
                    flowDetail = AutoMapper.Mapper.Map<FlowDetail, FlowDetail>(flowDetail);
                    if (sequece > 0)
                    {
                        flowDetail.ExternalSequence = sequece;
                    }
                    flowDetail.OrderQty = orderQty;
                }
                
                // Each row adds its own line to the flow in memory, so the order receives one line
                // per row.
                flow.AddFlowDetail(flowDetail);

            }
            // The flow, now carrying the imported lines, is turned into the order, and the header
            // fields below are then overwritten with the caller's values.
            OrderMaster orderMaster = TransferFlow2Order(flow, true);
            orderMaster.ReferenceOrderNo = refOrderNo;
            orderMaster.ExternalOrderNo = extOrderNo;
            orderMaster.StartTime = startTime;
            orderMaster.WindowTime = windowTime;
            orderMaster.Priority = priority;
            CreateOrder(orderMaster);
            return orderMaster.OrderNo;
        }

        /// <summary>
        /// Creates a quick transfer order on a flow for the given handling units.
        /// AddHuToOrderDetailInput fills the lines from the ids, start and window time are now, and
        /// the effective date comes from the caller.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public string CreateHuTransferOrder(string flowCode, IList<string> huIdList, DateTime effectiveDate)
        {
            FlowMaster flowMaster = this.genericMgr.FindById<FlowMaster>(flowCode);
            OrderMaster orderMaster = TransferFlow2Order(flowMaster, false);

            IList<OrderDetail> orderDetailList = new List<OrderDetail>();
            AddHuToOrderDetailInput(orderDetailList, huIdList);
            orderMaster.OrderDetails = orderDetailList;
            orderMaster.EffectiveDate = effectiveDate;
            orderMaster.WindowTime = DateTime.Now;
            orderMaster.StartTime = DateTime.Now;
            orderMaster.IsQuick = true;
            CreateOrder(orderMaster);
            return orderMaster.OrderNo;
        }

        /// <summary>
        /// Returns the order only when SecurityHelper.HasPermission approves it, so callers get
        /// null when permission is refused.
        /// </summary>
        public OrderMaster GetAuthenticOrder(string orderNo)
        {
            OrderMaster orderMaster = this.genericMgr.FindById<OrderMaster>(orderNo);
            if (SecurityHelper.HasPermission(orderMaster, false))
            {
                return orderMaster;
            }
            return null;
        }

        /// <summary>
        /// 根据物料和路线获取工序
        /// </summary>
        private void GenerateOrderOperation(OrderDetail orderDetail, OrderMaster orderMaster)
        {
            // A routing on the line takes precedence over the order header's routing; when neither
            // has one, the line's operations are left as they are.
            string routingCode = !string.IsNullOrWhiteSpace(orderDetail.Routing) ? orderDetail.Routing : orderMaster.Routing;
            if (!string.IsNullOrWhiteSpace(routingCode))
            {
                RoutingMaster routing = this.genericMgr.FindById<RoutingMaster>(routingCode);
                // Routing details are taken as of the order's start time, then mapped to
                // operations and sorted by Operation and then OpReference; for example, 20/B, 10/A
                // and 20/A come out as 10/A, 20/A, 20/B.
                IList<RoutingDetail> routingDetails = routingMgr.GetRoutingDetails(routingCode, orderMaster.StartTime);
                if (routingDetails != null && routingDetails.Count() > 0)
                {
                    IList<OrderOperation> orderOperations = routingDetails.Select(det => AutoMapper.Mapper.Map<RoutingDetail, OrderOperation>(det))
                        .OrderBy(det => det.Operation).ThenBy(det => det.OpReference)
                        .ToList();

                    orderDetail.OrderOperations = orderOperations;
                }
                else
                {
                    // A routing code with no details at that time is an error, not an empty
                    // operation list.
                    throw new BusinessException(Resources.PRD.Routing.Errors_RoutingDetailNotFound, routingCode);
                }
            }
        }
        #endregion
    }
}
