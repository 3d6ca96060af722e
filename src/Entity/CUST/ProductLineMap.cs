namespace com.Daldezo.Entity.CUST
{
    /// <summary>
    /// A van production line with its cab and chassis flows and their line-side locations.
    /// </summary>
    public class ProductLineMap
    {
        public int Id { get; set; }
        public string ProductLine { get; set; }
        public string CabFlow { get; set; }
        public string ChassisFlow { get; set; }
        public string VanLocation { get; set; }
        public string CabLocation { get; set; }
        public string ChassisLocation { get; set; }
    }
}
