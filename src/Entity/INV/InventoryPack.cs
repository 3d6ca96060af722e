using System.Collections.Generic;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.MD;

namespace com.Daldezo.Entity.INV
{
    /// <summary>
    /// Packs loose stock of a location into the handling unit HuId.
    /// </summary>
    public class InventoryPack
    {
        public string HuId { get; set; }
        public string Location { get; set; }
        public OccupyType OccupyType { get; set; }
        public string OccupyReferenceNo { get; set; }
        public IList<int> LocationLotDetailIdList { get; set; }
        public com.Daldezo.Entity.VIEW.HuStatus CurrentHu { get; set; }
        public Location CurrentLocation { get; set; }
    }
}
