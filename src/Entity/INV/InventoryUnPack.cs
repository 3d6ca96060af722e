/*
 * HuStatus here resolves to the VIEW type, not the CodeMaster enum.
 */
using com.Daldezo.Entity.VIEW;

namespace com.Daldezo.Entity.INV
{
    public class InventoryUnPack
    {
        public string HuId { get; set; }
        public HuStatus CurrentHu { get; set; }
    }
}
