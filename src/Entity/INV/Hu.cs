using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.INV
{
    public class Hu
    {
        public string HuId { get; set; }
        public HuOption HuOption { get; set; }
    }
}
