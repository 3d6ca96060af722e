using com.Daldezo.Entity;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.SCM;
using com.Daldezo.Service.Criteria;
using com.Daldezo.Utility;
using NHibernate.Expression;
using NHibernate.Util;
using com.Daldezo.Entity.Exception;
using Castle.Services.Transaction;
using com.Daldezo.Persistence;
using com.Daldezo.CodeMaster;
using com.Daldezo.Service.Ext.MasterData;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.PRD;
using System.Linq.Expressions;
using com.Daldezo.Entity.MRP;
using com.Daldezo.Entity.BIL;
using com.Daldezo.Entity.Exceptions;
using System.Transactions;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using com.Daldezo.Entity.VIEW;
using System.DirectoryServices.Protocols;
using com.Daldezo.Entity.INP;
using com.Daldezo.Entity.Create;
using com.Daldezo.Entity.TMS;
using com.Daldezo.Entity.SYS;
using com.Daldezo.Entity.View;
using com.Daldezo.Service.Ext.Criteria;

namespace com.Daldezo.Service.Impl
{
    [Transactional]
    public partial class OrderMgrImpl : BaseMgr, IOrderMgr
    {
        /// <summary>
        /// Handler for the OrderReleased event; the event accessors in this partial class attach to
        /// and detach from this single combined delegate.
        /// </summary>
        private OrderMgrImpl.OrderReleasedHandler orderReleasedHandler;

        /// <summary>
        /// These three static fields are shared by every OrderMgrImpl instance and thread, so a
        /// value stored by one call is seen by all others until it is replaced.
        /// </summary>
        private static string cachedStringA;
        private static string cachedStringB;
        /// <summary>
        /// Nullable so that "not yet set" can be told apart from a stored zero.
        /// </summary>
        private static int? cachedNumber;

        /// <summary>
        /// Collaborating managers; none is assigned here, so each stays null until the container or
        /// other code in this partial class sets it.
        /// </summary>
        private IGenericMgr genericMgr;
        private INumberControlMgr numberControlMgr;
        private IItemMgr itemMgr;
        private IBomMgr bomMgr;
        private IRoutingMgr routingMgr;
        private IFlowMgr flowMgr;
        private ISystemMgr systemMgr;
        private IIpMgr ipMgr;
        private IReceiptMgr receiptMgr;
        private ILocationDetailMgr locationDetailMgr;
        private IProductionLineMgr productionLineMgr;
        private IPickListMgr pickListMgr;
        private IQueryMgr queryMgr;
        private IHuMgr huMgr;
        private IEmailMgr emailMgr;
        private ISequenceMgr sequenceMgr;
        private IWorkingCalendarMgr workingCalendarMgr;
    }
}
