using Castle.Services.Transaction;
using log4net;


namespace com.Daldezo.Service.MRP.Impl
{
    [Transactional]
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        #region 变量定义

        /// <summary>
        /// Data access and items of the planning runs. The collaborators for working calendar,
        /// flow, order, system settings and customization data are the properties of
        /// MrpMgrImpl.GenMrpSnapShot.cs; the container fills them all.
        /// </summary>
        public IGenericMgr genericMgr { get; set; }
        public IItemMgr itemMgr { get; set; }

        /// <summary>
        /// One snapshot, one planning run and one release of extrusion plans at a time within this
        /// process.
        /// </summary>
        private static readonly object GetMrpSnapShotLock = new object();
        private static readonly object RunMrpLock = new object();
        private static readonly object ReleaseExPlanLock = new object();
        private static ILog logGenMrpSnapShot = LogManager.GetLogger("MrpSnapShotLog");

        #endregion
    }
}
