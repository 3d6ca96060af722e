namespace com.Daldezo.Entity.MRP.MD
{
    public class ProdLineExInstance
    {
        public int Id { get; set; }
        public double MrpSpeed { get; set; }
    }
}
