/*
 * Master data of an item: code, description, unit, reference code, unit count, option and work
 * hours.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MD
{
    public class Item
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Uom { get; set; }
        public string ReferenceCode { get; set; }
        public decimal UnitCount { get; set; }
        public ItemOption ItemOption { get; set; }

        /// <summary>
        /// Minutes of work per unit count.
        /// </summary>
        public double WorkHour { get; set; }

        public string CodeDescription
        {
            // Code "A1" with description "Bolt" gives "A1[Bolt]"; a null description gives "A1[]".
            get { return Code + "[" + Description + "]"; }
        }
    }
}
