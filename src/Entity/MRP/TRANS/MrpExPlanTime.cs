/*
 * Switch, up and used time of a product line for one DateIndex; the class carries no Id.
 */
namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpExPlanTime
    {
        public string ProductLine { get; set; }
        public string DateIndex { get; set; }
        public double SwitchTime { get; set; }
        public double UpTime { get; set; }
        public double UsedTime { get; set; }
    }
}
