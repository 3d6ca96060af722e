namespace com.Daldezo.Service.Impl
{
    public class SystemMgrImpl : BaseMgr, ISystemMgr
    {
    }
}
