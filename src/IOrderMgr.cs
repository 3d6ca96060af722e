namespace com.Daldezo.Service
{
    public interface IOrderMgr
    {
    }
}
