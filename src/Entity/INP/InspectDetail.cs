namespace com.Daldezo.Entity.INP
{
    public class InspectDetail
    {
        public int Id { get; set; }
    }
}
