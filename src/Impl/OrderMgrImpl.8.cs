namespace com.Daldezo.Service.Impl
{
    using com.Daldezo.Entity.ORD;
    using com.Daldezo.Entity.SYS;
    using Castle.Services.Transaction;
    using com.Daldezo.Service.Ext.Criteria;
    using com.Daldezo.Entity.Exception;

    using com.Daldezo.Utility;
    using com.Daldezo.Service.Exception;
    using com.Daldezo.Entity;
    using com.Daldezo.CodeMaster;
    using System.Web.Services;
    using System.Net.Mail;
    using com.Daldezo.Entity.Criteria;
    using com.Daldezo.Entity.MD;
    using com.Daldezo.Entity.ACC;
    using com.Daldezo.Entity.VIEW;
    using com.Daldezo.Entity.INV;
    using com.Daldezo.Entity.INP;
    using com.Daldezo.Entity.MRP.TRANS;
    using com.Daldezo.Entity.PRD;
    using com.Daldezo.Service.Procurement;
    using com.Daldezo.Service.Distribution;
    using com.Daldezo.Service.Production;
    using com.Daldezo.Service.SI;
    using com.Daldezo.Entity.SCM;
    using com.Daldezo.Service.Criteria;
    using com.Daldezo.Entity.SI.SD_INVOICE;
    using com.Daldezo.Service.INP;
    using com.Daldezo.Procedure;
    using com.Daldezo.Service.Distribution.Impl;
    using com.Daldezo.Service.Customize.QAD;
    using com.Daldezo.Service.Customize;
    using com.Daldezo.Service.Impl.SI;
    using com.Daldezo.Service.HumanResources.Impl;
    using com.Daldezo.Service.MasterData.Impl;
    using com.Daldezo.Service.CUST;
    using com.Daldezo.Service.CUST.Impl;
    using com.Daldezo.Entity.MRP.MD;
    using com.Daldezo.Persistence;
    using com.Daldezo.Service.Customize.EDI;
    using com.Daldezo.Service.CUST.GI;
    using com.Daldezo.Entity.MRP.TMS;
    using com.Daldezo.Entity.CUST;
    using com.Daldezo.Service.Customize.CYRONIA;
    using com.Daldezo.Entity.Customize;
    using com.Daldezo.Service.Customize.CYRONIA.EDI;

    public partial class OrderMgrImpl : BaseMgr, IOrderMgr
    {
        /// <summary>
        /// One delegate type covers both cases: the bool tells the target whether the EntityBase
        /// passed in is an order or master data, so both must be set consistently by the caller.
        /// </summary>
        public delegate void AsyncSend(EntityBase masterData, bool isOrder);
        /// <summary>
        /// Carries only the released OrderMaster, so a handler gets no user or transaction
        /// information through this signature.
        /// </summary>
        public delegate void OrderReleasedHandler(OrderMaster orderMaster);
    
        /// <summary>
        /// Private, so only code inside OrderMgrImpl, across all its partial files, can use this
        /// type. The user is passed in explicitly rather than read from the current context, so a
        /// background caller must supply it.
        /// </summary>
        private delegate void AsyncCreateSapProcOrderDelegate(OrderMaster orderMaster, User user);
    }
}
