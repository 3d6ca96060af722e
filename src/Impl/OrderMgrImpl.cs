/*
 * Declares the state of the partial OrderMgrImpl class, marked Transactional from
 * Castle.Services.Transaction: a handler field, three static cached values and public settable
 * references to other manager services.
 */
using Castle.Services.Transaction;

namespace com.Daldezo.Service.Impl
{
    [Transactional]
    public partial class OrderMgrImpl : BaseMgr, IOrderMgr
    {
        private OrderMgrImpl.OrderReleasedHandler orderReleasedHandler;

        /// <summary>
        /// These three fields are static, so each value is shared by every OrderMgrImpl instance;
        /// the nullable int starts as null.
        /// </summary>
        private static string cachedStringA;
        private static string cachedStringB;
        private static int? cachedNumber;

        /// <summary>
        /// Each service property stays null until some caller assigns it.
        /// </summary>
        public IGenericMgr genericMgr { get; set; }
        public INumberControlMgr numberControlMgr { get; set; }
        public IItemMgr itemMgr { get; set; }
        public IBomMgr bomMgr { get; set; }
        public IRoutingMgr routingMgr { get; set; }
        public IFlowMgr flowMgr { get; set; }
        public ISystemMgr systemMgr { get; set; }
        public IIpMgr ipMgr { get; set; }
        public IReceiptMgr receiptMgr { get; set; }
        public ILocationDetailMgr locationDetailMgr { get; set; }
        public IProductionLineMgr productionLineMgr { get; set; }
        public IPickListMgr pickListMgr { get; set; }
        public IQueryMgr queryMgr { get; set; }
        public IHuMgr huMgr { get; set; }
        public IEmailMgr emailMgr { get; set; }
        public ISequenceMgr sequenceMgr { get; set; }
        public IWorkingCalendarMgr workingCalendarMgr { get; set; }
    }
}
