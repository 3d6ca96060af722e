namespace com.Daldezo.Service
{
    public interface IGenericMgr : IQueryMgr
    {
        void Create(object instance);
    }
}
