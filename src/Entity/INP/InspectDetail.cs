/*
 * One line of an inspect order: an item and quantity with its units, lot or handling unit, origin
 * location, maker and consignment bill link.
 */
namespace com.Daldezo.Entity.INP
{
    public class InspectDetail
    {
        public int Id { get; set; }
        public string InspectNo { get; set; }
        public int Sequence { get; set; }
        public string Item { get; set; }
        public string Uom { get; set; }
        public string BaseUom { get; set; }
        public decimal UnitQty { get; set; }
        public decimal InspectQty { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public string LocationFrom { get; set; }
        public string CurrentLocation { get; set; }
        public decimal CurrentTransferQty { get; set; }
        public string ManufactureParty { get; set; }
        public bool IsConsignment { get; set; }
        /// <summary>
        /// Nullable, so a line may carry no plan bill id at all.
        /// </summary>
        public int? PlanBill { get; set; }
    }
}
