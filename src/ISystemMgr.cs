namespace com.Daldezo.Service
{
    public interface ISystemMgr
    {
    }
}
