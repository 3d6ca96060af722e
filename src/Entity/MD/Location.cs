namespace com.Daldezo.Entity.MD
{
    public class Location
    {
        public string Code { get; set; }
    }
}
