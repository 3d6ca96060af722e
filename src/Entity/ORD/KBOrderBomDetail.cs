namespace com.Daldezo.Entity.ORD
{
    /// <summary>
    /// A line of an order's BOM that the kanban flow supplies.
    /// </summary>
    public class KBOrderBomDetail
    {
        public int Id { get; set; }
        public int OrderBomDetId { get; set; }
        public string Flow { get; set; }
    }
}
