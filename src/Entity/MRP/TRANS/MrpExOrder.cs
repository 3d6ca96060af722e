using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpExOrder
    {
        public int Id { get; set; }
        public string PlanNo { get; set; }
        public string ExOrderNo { get; set; }
        public OrderStatus Status { get; set; }
    }
}
