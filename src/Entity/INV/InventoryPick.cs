/*
 * A pick request naming only the handling unit to pick.
 */
namespace com.Daldezo.Entity.INV
{
    public class InventoryPick
    {
        public string HuId { get; set; }
    }
}
