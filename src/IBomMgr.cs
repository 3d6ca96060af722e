namespace com.Daldezo.Service
{
    /// <summary>
    /// Nothing of it is called yet.
    /// </summary>
    public interface IBomMgr
    {
    }
}
