namespace com.Daldezo.Entity
{
    /// <summary>
    /// An order or master data record, as handed to OrderMgrImpl.AsyncSend.
    /// </summary>
    public abstract class EntityBase
    {
    }
}
