namespace com.Daldezo.Entity.SCM
{
    public class FlowDetail
    {
        public int Id { get; set; }
    }
}
