

namespace com.Daldezo.Entity.SCM
{
    public class FlowMaster
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string PartyFrom { get; set; }
        public string PartyTo { get; set; }
        public com.Daldezo.CodeMaster.FlowStrategy FlowStrategy { get; set; }
    }
}
