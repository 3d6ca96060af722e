/*
 * Provides handling-unit stock lookups, history inventory queries and the stock-out side of
 * shipment posting. Hu lookups read current stock rows by handling-unit id through the generic
 * manager, and the history methods pass a location, a comma-joined item list and a date to stored
 * procedures through the SQL DAO, mapping each result row into a DTO. InventoryOut turns each
 * input line of a shipment detail into a negative InventoryIO, posts it through RecordInventory,
 * then groups the returned transactions by consignment and bill keys and writes one
 * LocationTransaction per group. GetTransactionType decides whether stock is posted at all or only
 * in-memory transactions are returned. The collaborator properties must be assigned before any
 * method runs, since every method calls through them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SD = System.Data;
using System.Data;
using System.Data.SqlClient;
using Castle.Services.Transaction;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.BIL;
using com.Daldezo.Entity.Exception;

namespace com.Daldezo.Service.Impl
{
    public partial class LocationDetailMgrImpl : BaseMgr, ILocationDetailMgr
    {
        #region 变量定义
        /// <summary>
        /// Backs the query-string lookups and the creation of LocationTransaction rows; each
        /// collaborator property only reads and writes its private field.
        /// </summary>
        public IGenericMgr genericMgr
        {
            get { return ehv; }
            set { ehv = value; }
        }
        public IBillMgr billMgr
        {
            get { return ehw; }
            set { ehw = value; }
        }
        public ISystemMgr systemMgr
        {
            get { return ehx; }
            set { ehx = value; }
        }
        public IFinanceCalendarMgr financeCalendarMgr
        {
            get { return ehy; }
            set { ehy = value; }
        }
        public IHuMgr huMgr
        {
            get { return ehz; }
            set { ehz = value; }
        }
        public IItemMgr itemMgr
        {
            get { return eia; }
            set { eia = value; }
        }
        /// <summary>
        /// Runs the stored procedures behind both history queries, returning either a DataSet or a
        /// data reader.
        /// </summary>
        public com.Daldezo.Persistence.ISqlDao sqlDao
        {
            get { return eib; }
            set { eib = value; }
        }
        #endregion

        //查询hu当前库存
        public LocationLotDetail GetHuLocationLotDetail(string huId)
        {
            // The query takes the single huId as its only positional parameter.
            IList<LocationLotDetail> locationDetailList = genericMgr.FindAll<LocationLotDetail>(SelectHuStatement, new object[] { huId });
            if (locationDetailList != null && locationDetailList.Count > 0)
            {
                // A handling unit found in more than one stock row is treated as a data error
                // instead of picking one of them.
                if (locationDetailList.Count > 1)
                {
                    throw new TechnicalException("HuId " + huId + " in more than one location.");
                }
                return locationDetailList[0];
            }
            else
            {
                // A null or empty result means the Hu has no current stock row, and callers get
                // null rather than an exception.
                return null;
            }
        }

        //查询多个Hu当前库存
        public IList<LocationLotDetail> GetHuLocationLotDetails(IList<string> huIdList)
        {
            // Null or empty input yields null, not an empty list, so callers must null-check the
            // result.
            if (huIdList == null || huIdList.Count == 0)
            {
                return null;
            }
            else
            {
                // Builds an IN clause with one positional placeholder per id, e.g. ids [H1, H2,
                // H3] give "from LocationLotDetail where HuId in (?,?,?)" with paramList holding
                // H1, H2, H3 in the same order.
                string whereStatement = string.Empty;
                IList<object> paramList = new List<object>();
                foreach (string huId in huIdList)
                {
                    if (whereStatement == string.Empty)
                    {
                        whereStatement = "from LocationLotDetail where HuId in (?";
                    }
                    else
                    {
                        whereStatement += ",?";
                    }
                    paramList.Add(huId);
                }
                // The input list is non-empty here, so whereStatement already holds the opening
                // "in (?" before the closing parenthesis is added.
                whereStatement += ")";

                // Loads the Hu records for the same ids so that each stock row can be stamped with
                // its Hu's ItemVersion.
                IList<Hu> huList = genericMgr.FindAllIn<Hu>("from Hu where HuId in (?", huIdList, null);
                IList<LocationLotDetail> huLocationLotDetailList = genericMgr.FindAll<LocationLotDetail>(whereStatement, paramList.ToArray());
                foreach (LocationLotDetail huLocationLotDetail in huLocationLotDetailList)
                {
                    // ItemVersion is copied from the Hu record whose HuId matches this stock row.
                    huLocationLotDetail.ItemVersion = huList.Where(h => h.HuId == huLocationLotDetail.HuId).FirstOrDefault().ItemVersion;
                }
                return huLocationLotDetailList;
            }
        }

        //查询历史库存
        public IList<HistoryInventory> GetHistoryLocationDetails(string locatoin, IList<string> itemList, DateTime historyDate, string SortDesc, int PageSize, int Page)
        {
            SqlParameter[] parm = new SqlParameter[6];
            // The stored procedure takes the location, a comma-separated item list and the as-of
            // date.
            parm[0] = new SqlParameter("@Location", SD.SqlDbType.VarChar, 50);
            parm[0].Value = locatoin;

            //拼接物料代码
            string item = null;
            // Joins items with commas, e.g. [A, B, C] becomes "A,B,C"; a null or empty list leaves
            // item null, and that null is what @Item receives.
            if (itemList != null && itemList.Count > 0)
            {
                foreach (string i in itemList)
                {
                    if (item == null)
                    {
                        item = i;
                    }
                    else
                    {
                        item = item + "," + i;
                    }

                }
            }
            // The joined item list travels as a single VarChar(4000) parameter.
            parm[1] = new SqlParameter("@Item", SD.SqlDbType.VarChar, 4000);
            parm[1].Value = item;
            parm[2] = new SqlParameter("@HistoryDate", SD.SqlDbType.DateTime);
            parm[2].Value = historyDate;

            // Only the first table of the returned DataSet is read.
            DataSet dataSet = sqlDao.GetDatasetByStoredProcedure("USP_Busi_GetHistoryInv", parm);
            IList<HistoryInventory> historyInventoryList = new List<HistoryInventory>();
            foreach (DataRow dr in dataSet.Tables[0].Rows)
            {
                HistoryInventory historyInventory = new HistoryInventory();
                // Location and Item are cast straight to string, so these columns must come back
                // non-null.
                historyInventory.Location = (string)dr["Location"];
                historyInventory.Item = (string)dr["Item"];
                // ManufactureParty may be NULL in the result; it maps to an empty string instead.
                historyInventory.ManufactureParty = dr["ManufactureParty"] != DBNull.Value ? (string)dr["ManufactureParty"] : "";
                // Convert.ToDecimal accepts whichever numeric column type the procedure returns
                // for the quantity columns.
                historyInventory.Qty = Convert.ToDecimal(dr["Qty"]);
                historyInventory.CsQty = Convert.ToDecimal(dr["CsQty"]);
                historyInventory.RejectQty = Convert.ToDecimal(dr["RejectQty"]);
                historyInventory.QualifyQty = Convert.ToDecimal(dr["QualifyQty"]);
                historyInventory.RejectQty = Convert.ToDecimal(dr["RejectQty"]);
                historyInventory.ATPQty = Convert.ToDecimal(dr["ATPQty"]);
                historyInventory.FreezeQty = Convert.ToDecimal(dr["FreezeQty"]);
                historyInventoryList.Add(historyInventory);
            }
            return historyInventoryList;
        }

        /// <summary>
        /// Returns per-handling-unit history for a location as of a date, read row by row from a
        /// data reader that the using declaration disposes when the method exits.
        /// </summary>
        public IList<HuHistoryInventory> GetHuHistoryLocationDetails(string locatoin, IList<string> itemList, DateTime historyDate)
        {
            // Parameters are built the same way as in GetHistoryLocationDetails, including the
            // comma-joined item list.
            SqlParameter[] parm = new SqlParameter[3];
            parm[0] = new SqlParameter("@Location", SD.SqlDbType.VarChar, 50);
            parm[0].Value = locatoin;

            //拼接物料代码
            string item = null;
            if (itemList != null && itemList.Count > 0)
            {
                foreach (string i in itemList)
                {
                    if (item == null)
                    {
                        item = i;
                    }
                    else
                    {
                        item = item + "," + i;
                    }

                }
            }
            parm[1] = new SqlParameter("@Item", SD.SqlDbType.VarChar, 4000);
            parm[1].Value = item;
            parm[2] = new SqlParameter("@HistoryDate", SD.SqlDbType.DateTime);
            parm[2].Value = historyDate;
            using IDataReader dataReader = sqlDao.GetDataReaderByStoredProcedure("USP_Busi_GetHuHistoryInv", parm);
            // A null reader returns null rather than an empty list.
            if (dataReader != null)
            {
                IList<HuHistoryInventory> huHistoryInventoryList = new List<HuHistoryInventory>();
                while (dataReader.Read())
                {
                    HuHistoryInventory huHistoryInventory = new HuHistoryInventory();
                    huHistoryInventory.Location = dataReader["Location"].ToString();
                    huHistoryInventory.Item = dataReader["Item"].ToString();
                    // HuId and LotNo are read by column ordinals 4 and 5, so the procedure must
                    // keep them in those positions.
                    huHistoryInventory.HuId = dataReader.GetValue(4).ToString();
                    huHistoryInventory.LotNo = dataReader.GetValue(5).ToString();
                    // Qty is unboxed directly to decimal, so the column must be a SQL decimal or
                    // numeric type; an integer column would throw InvalidCastException.
                    huHistoryInventory.Qty = (Decimal)dataReader["Qty"];
                    // QualityType arrives as an integer and is cast to the enum by its numeric
                    // value.
                    huHistoryInventory.QualityType = (com.Daldezo.CodeMaster.QualityType)int.Parse(dataReader["QualityType"].ToString());
                    huHistoryInventoryList.Add(huHistoryInventory);
                }
                return huHistoryInventoryList;
            }
            else
            {
                return null;
            }
        }

        #region 出库
        /// <summary>
        /// Uses the current time as the effective date; Castle's Requires mode joins an existing
        /// transaction or starts one, so the posting commits or rolls back as a unit.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InventoryOut(IpDetail ipDetail)
        {
            return InventoryOut(ipDetail, DateTime.Now);
        }

        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InventoryOut(IpDetail ipDetail, DateTime effectiveDate)
        {
            List<InventoryTransaction> inventoryTransactionList = new List<InventoryTransaction>();
            // A null type marks order combinations that do not issue stock from the location here;
            // the else-if branch below decides which of them are accepted.
            com.Daldezo.CodeMaster.TransactionType? transType = GetTransactionType(ipDetail);
            if (transType != null)
            {
                // Each input line, e.g. one per Hu or lot, is posted and summarised separately.
                foreach (IpDetailInput inputDetail in ipDetail.IpDetailInputs)
                {
                    #region 库存记录
                    InventoryIO inventoryIO = new InventoryIO();
                    inventoryIO.Location = ipDetail.LocationFrom;
                    inventoryIO.Item = ipDetail.Item;
                    inventoryIO.HuId = inputDetail.HuId;
                    // Quantities are negative base-unit amounts: ShipQty 5 with UnitQty 12 posts
                    // -60.
                    inventoryIO.Qty = -inputDetail.ShipQty * ipDetail.UnitQty;
                    inventoryIO.LotNo = inputDetail.LotNo;
                    inventoryIO.QualityType = ipDetail.QualityType;
                    // Only qualified stock counts as available-to-promise, and outbound stock is
                    // never flagged frozen here.
                    inventoryIO.IsATP = ipDetail.QualityType == com.Daldezo.CodeMaster.QualityType.Qualified;
                    inventoryIO.IsFreeze = false;
                    inventoryIO.IsCreatePlanBill = inputDetail.IsCreatePlanBill;
                    inventoryIO.IsConsignment = inputDetail.IsConsignment;
                    inventoryIO.PlanBill = inputDetail.PlanBill;
                    inventoryIO.ActingBill = inputDetail.ActingBill;
                    inventoryIO.TransactionType = transType.Value;
                    inventoryIO.OccupyType = inputDetail.OccupyType;
                    inventoryIO.OccupyReferenceNo = inputDetail.OccupyReferenceNo;
                    inventoryIO.IsVoid = ipDetail.IsVoid;
                    inventoryIO.EffectiveDate = effectiveDate;
                    inventoryIO.ManufactureParty = inputDetail.ManufactureParty;
                    // RecordInventory returns the inventory transactions it produced for this
                    // input, and each one is tagged with the input's WMSIpSeq.
                    IList<InventoryTransaction> trans = RecordInventory(inventoryIO);
                    foreach (InventoryTransaction inventoryTran in trans)
                    {
                        inventoryTran.WMSIpSeq = inputDetail.WMSIpSeq;
                    }
                    #endregion

                    #region 汇总记录
                    // Runs after RecordInventory because the location transaction quantities are
                    // summed from the transactions it returned.
                    RecordLocationTransaction(ipDetail, inputDetail, effectiveDate, transType.Value, trans);
                    #endregion
                    inventoryTransactionList.AddRange(trans);
                }
            }
            else if (((ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.Procurement || ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.ScheduleLine || ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.CustomerGoods) && ipDetail.OrderSubType == CodeMaster.OrderSubType.Normal)
               || (ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.Distribution && ipDetail.OrderSubType == CodeMaster.OrderSubType.Return)
               || ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.SubContract || ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.Production)
            {
                // For these order types no stock is posted; each input line becomes one in-memory
                // transaction with no bill, consignment or occupancy, and nothing goes through
                // RecordInventory or RecordLocationTransaction.
                inventoryTransactionList = new List<InventoryTransaction>();
                foreach (IpDetailInput inputDetail in ipDetail.IpDetailInputs)
                {
                    InventoryTransaction inventoryTransaction = new InventoryTransaction();
                    inventoryTransaction.Item = ipDetail.Item;
                    inventoryTransaction.HuId = inputDetail.HuId;
                    inventoryTransaction.LotNo = inputDetail.LotNo;
                    inventoryTransaction.IsConsignment = false;
                    inventoryTransaction.IsCreatePlanBill = false;
                    inventoryTransaction.Qty = -inputDetail.ShipQty * ipDetail.UnitQty;
                    inventoryTransaction.QualityType = ipDetail.QualityType;
                    inventoryTransaction.IsATP = ipDetail.QualityType == com.Daldezo.CodeMaster.QualityType.Qualified;
                    inventoryTransaction.IsFreeze = false;
                    inventoryTransaction.OccupyType = CodeMaster.OccupyType.None;
                    inventoryTransactionList.Add(inventoryTransaction);
                }
            }
            else
            {
                // Any other combination that yields no transaction type, e.g. a transfer whose
                // subtype is neither Normal nor Return, is rejected with a TechnicalException.
                throw new TechnicalException("未知情况，需要跟踪。");
            }
            return inventoryTransactionList;
        }

        /// <summary>
        /// Maps order type, subtype and the void flag to an issue transaction type; the void flag
        /// selects the _VOID counterpart, e.g. Distribution with Normal gives ISS_SO, or
        /// ISS_SO_VOID when voided, and unknown order types throw.
        /// </summary>
        private com.Daldezo.CodeMaster.TransactionType? GetTransactionType(IpDetail ipDetail)
        {
            if (ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.Procurement || ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.CustomerGoods)
            {
                if (ipDetail.OrderSubType == com.Daldezo.CodeMaster.OrderSubType.Normal)
                {
                    // Normal procurement and customer-goods shipments issue nothing here; only
                    // their returns get a transaction type.
                    return null;
                }
                else if (ipDetail.OrderSubType == com.Daldezo.CodeMaster.OrderSubType.Return)
                {
                    if (!ipDetail.IsVoid)
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_PO_RTN;
                    }
                    else
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_PO_RTN_VOID;
                    }
                }
            }
            else if (ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.ScheduleLine)
            {
                if (ipDetail.OrderSubType == com.Daldezo.CodeMaster.OrderSubType.Normal)
                {
                    return null;
                }
                else if (ipDetail.OrderSubType == com.Daldezo.CodeMaster.OrderSubType.Return)
                {
                    if (!ipDetail.IsVoid)
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_SL_RTN;
                    }
                    else
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_SL_RTN_VOID;
                    }
                }
            }
            else if (ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.Distribution)
            {
                if (ipDetail.OrderSubType == com.Daldezo.CodeMaster.OrderSubType.Normal)
                {
                    if (!ipDetail.IsVoid)
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_SO;
                    }
                    else
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_SO_VOID;
                    }
                }
                else if (ipDetail.OrderSubType == com.Daldezo.CodeMaster.OrderSubType.Return)
                {
                    // Distribution returns get no issue type, so InventoryOut handles them in its
                    // in-memory branch.
                    return null;
                }
            }
            else if (ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.Transfer)
            {
                if (ipDetail.OrderSubType == com.Daldezo.CodeMaster.OrderSubType.Normal)
                {
                    if (!ipDetail.IsVoid)
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_TR;
                    }
                    else
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_TR_VOID;
                    }
                }
                else if (ipDetail.OrderSubType == com.Daldezo.CodeMaster.OrderSubType.Return)
                {
                    if (!ipDetail.IsVoid)
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_TR_RTN;
                    }
                    else
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_TR_RTN_VOID;
                    }
                }
            }
            else if (ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.SubContractTransfer)
            {
                if (ipDetail.OrderSubType == com.Daldezo.CodeMaster.OrderSubType.Normal)
                {
                    if (!ipDetail.IsVoid)
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_STR;
                    }
                    else
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_STR_VOID;
                    }
                }
                else if (ipDetail.OrderSubType == com.Daldezo.CodeMaster.OrderSubType.Return)
                {
                    if (!ipDetail.IsVoid)
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_STR_RTN;
                    }
                    else
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_STR_RTN_VOID;
                    }
                }
            }
            else if (ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.Production)
            {
                if (ipDetail.OrderSubType == com.Daldezo.CodeMaster.OrderSubType.Return)
                {
                    if (!ipDetail.IsVoid)
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_WO_RTN;
                    }
                    else
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_WO_RTN_VOID;
                    }
                }
                // Production details other than returns get no issue type.
                return null;
            }
            else if (ipDetail.OrderType == com.Daldezo.CodeMaster.OrderType.SubContract)
            {
                if (ipDetail.OrderSubType == com.Daldezo.CodeMaster.OrderSubType.Return)
                {
                    if (!ipDetail.IsVoid)
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_SWO_RTN;
                    }
                    else
                    {
                        return com.Daldezo.CodeMaster.TransactionType.ISS_SWO_RTN_VOID;
                    }
                }
                // Subcontract details other than returns get no issue type.
                return null;
            }
            else
            {
                // Order types with no branch above are rejected, with the order type named in the
                // message.
                throw new TechnicalException("Wrong order type of ipDetail:[" + ipDetail.OrderType + "]");
            }

            return null;
        }

        /// <summary>
        /// Groups one input line's transactions by consignment flag, plan bill and acting bill and
        /// writes one LocationTransaction per group, converting summed quantities back to order
        /// units; e.g. two transactions of -30 with the same keys and UnitQty 12 give one record
        /// with Qty -5.
        /// </summary>
        private void RecordLocationTransaction(IpDetail ipDetail, IpDetailInput ipDetailInput,
            DateTime effectiveDate, com.Daldezo.CodeMaster.TransactionType transType,
            IList<InventoryTransaction> inventoryTransactionList)
        {
            // One timestamp is taken up front, so every group written in this call shares the same
            // CreateDate.
            DateTime createDate = DateTime.Now;
            var locationTransactions = from trans in inventoryTransactionList
                                       group trans by new
                                       {
                                           trans.IsConsignment,
                                           trans.PlanBill,
                                           trans.ActingBill
                                       } into result
                                       select new
                                       {
                                           IsConsignment = result.Key.IsConsignment,
                                           PlanBill = result.Key.PlanBill,
                                           ActingBill = result.Key.ActingBill,
                                           Qty = result.Sum(trans => trans.Qty),
                                           PlanBillQty = result.Sum(trans => trans.PlanBillQty),
                                           ActingBillQty = result.Sum(trans => trans.ActingBillQty),
                                           InventoryTransactionList = result.ToList()
                                       };
            foreach (var locationTransaction in locationTransactions)
            {
                LocationTransaction locTrans = new LocationTransaction();
                locTrans.OrderNo = ipDetail.OrderNo;
                locTrans.OrderType = ipDetail.OrderType;
                locTrans.OrderSubType = ipDetail.OrderSubType;
                locTrans.OrderDetailSequence = ipDetail.OrderDetailSequence;
                // OrderDetailId.Value throws when the detail has no order detail id, so only
                // order-linked details can be posted.
                locTrans.OrderDetailId = ipDetail.OrderDetailId.Value;
                locTrans.IpNo = ipDetail.IpNo;
                locTrans.IpDetailId = ipDetail.Id;
                locTrans.IpDetailSequence = ipDetail.Sequence;
                locTrans.ReceiptNo = string.Empty;
                locTrans.SequenceNo = ipDetailInput.SequenceNo;
                locTrans.Item = ipDetail.Item;
                locTrans.Uom = ipDetail.Uom;
                locTrans.BaseUom = ipDetail.BaseUom;
                // Dividing by UnitQty reverses the base-unit scaling from InventoryOut; UnitQty
                // must be non-zero.
                locTrans.Qty = locationTransaction.Qty / ipDetail.UnitQty;
                locTrans.UnitQty = ipDetail.UnitQty;
                locTrans.IsConsignment = locationTransaction.IsConsignment;
                // PlanBill is kept only on consignment groups, whereas an acting bill is copied
                // whenever present.
                if (locationTransaction.IsConsignment && locationTransaction.PlanBill != null)
                {
                    locTrans.PlanBill = locationTransaction.PlanBill.Value;
                }
                locTrans.PlanBillQty = locationTransaction.PlanBillQty / ipDetail.UnitQty;

                if (locationTransaction.ActingBill != null)
                {
                    locTrans.ActingBill = locationTransaction.ActingBill.Value;
                }
                locTrans.ActingBillQty = locationTransaction.ActingBillQty / ipDetail.UnitQty;
                locTrans.QualityType = ipDetail.QualityType;
                locTrans.HuId = ipDetailInput.HuId;
                locTrans.LotNo = ipDetailInput.LotNo;
                locTrans.TransactionType = transType;
                locTrans.IOType = CodeMaster.TransactionIOType.Out;
                locTrans.PartyFrom = ipDetail.CurrentPartyFrom;
                locTrans.PartyTo = ipDetail.CurrentPartyTo;
                locTrans.LocationFrom = ipDetail.LocationFrom;
                locTrans.LocationTo = ipDetail.LocationTo;
                locTrans.LocationIOReason = string.Empty;
                locTrans.EffectiveDate = effectiveDate;
                // The creating user is taken from the current security context.
                locTrans.CreateUserId = SecurityContextHolder.Get().Id;
                locTrans.CreateDate = createDate;
                // The record is persisted first, then handed with its group's inventory
                // transactions to RecordLocationTransactionDetail.
                genericMgr.Create(locTrans);

                //汇总记录
                RecordLocationTransactionDetail(locTrans, locationTransaction.InventoryTransactionList);
            }
        }
        #endregion

        #region 入库
        /// <summary>
        /// Receipt-side counterpart of InventoryOut(IpDetail): it delegates with the current time
        /// as the effective date under the same transaction mode.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public IList<InventoryTransaction> InventoryIn(ReceiptDetail receiptDetail)
        {
            return InventoryIn(receiptDetail, DateTime.Now);
        }
        #endregion
    }
}
