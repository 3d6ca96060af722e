using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.MD;

namespace com.Daldezo.Entity.INV
{
    /// <summary>
    /// One handling unit of a repack: a source (UnPack) or a target (Pack).
    /// </summary>
    public class InventoryRePack
    {
        public string HuId { get; set; }
        public RePackType Type { get; set; }
        public string Location { get; set; }
        public com.Daldezo.Entity.VIEW.HuStatus CurrentHu { get; set; }
        public Location CurrentLocation { get; set; }
    }
}
