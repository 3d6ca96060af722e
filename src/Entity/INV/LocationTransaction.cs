namespace com.Daldezo.Entity.INV
{
    public class LocationTransaction
    {
        public long Id { get; set; }
    }
}
