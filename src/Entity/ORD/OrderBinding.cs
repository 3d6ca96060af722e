using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.SCM;

namespace com.Daldezo.Entity.ORD
{
    /// <summary>
    /// An order (OrderNo) that makes an order of BindFlow (BindOrderNo, once made) for its needs.
    /// </summary>
    public class OrderBinding
    {
        public int Id { get; set; }
        public string OrderNo { get; set; }
        public string BindFlow { get; set; }
        public BindType BindType { get; set; }
        public string BindOrderNo { get; set; }

        // Not stored.
        public FlowMaster CurrentBindFlowMaster;
    }
}
