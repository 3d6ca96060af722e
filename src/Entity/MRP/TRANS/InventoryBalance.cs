/*
 * Stock of an item at a location captured at SnapTime, with the safe and maximum stock stored
 * beside the quantity.
 */
using System;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class InventoryBalance
    {
        public int Id { get; set; }
        public DateTime SnapTime { get; set; }
        public string Item { get; set; }
        public string Location { get; set; }
        public double Qty { get; set; }
        public double SafeStock { get; set; }
        public double MaxStock { get; set; }
    }
}
