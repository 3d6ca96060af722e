namespace com.Daldezo.Entity.MRP.MD
{
    public class WorkCalendar
    {
        public int Id { get; set; }
    }
}
