namespace com.Daldezo.Entity.MRP.MD
{
    public class ProdLineEx
    {
        public int Id { get; set; }
        public double MrpSpeed { get; set; }
    }
}
