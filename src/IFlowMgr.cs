namespace com.Daldezo.Service
{
    public interface IFlowMgr
    {
    }
}
