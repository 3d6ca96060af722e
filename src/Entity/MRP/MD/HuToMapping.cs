namespace com.Daldezo.Entity.MRP.MD
{
    public class HuToMapping
    {
    }
}
