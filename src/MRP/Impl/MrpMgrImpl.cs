using Castle.Services.Transaction;


namespace com.Daldezo.Service.MRP.Impl
{
    [Transactional]
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        #region 变量定义

        /// <summary>
        /// Collaborators used by the planning runs for working calendar, flow, order, system
        /// settings and customization data.
        /// </summary>
        private IWorkingCalendarMgr workingCalendarMgr;
        private IFlowMgr flowMgr;
        private IOrderMgr orderMgr;
        private ISystemMgr systemMgr;
        private ICustomizationMgr customizationMgr;

        #endregion
    }
}
