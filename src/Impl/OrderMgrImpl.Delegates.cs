/*
 * Declares three delegate signatures nested in OrderMgrImpl, two public and one private to the
 * class.
 */
namespace com.Daldezo.Service.Impl
{
    using com.Daldezo.Entity.ORD;

    using com.Daldezo.Entity;
    using com.Daldezo.Entity.ACC;

    public partial class OrderMgrImpl : BaseMgr, IOrderMgr
    {
        public delegate void AsyncSend(EntityBase masterData, bool isOrder);
        public delegate void OrderReleasedHandler(OrderMaster orderMaster);
    
        /// <summary>
        /// Being private, only code inside OrderMgrImpl can name this delegate type.
        /// </summary>
        private delegate void AsyncCreateSapProcOrderDelegate(OrderMaster orderMaster, User user);
    }
}
