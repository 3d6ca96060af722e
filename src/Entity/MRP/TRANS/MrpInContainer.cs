using System.Collections.Generic;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.MRP.MD;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpInContainer
    {
        /// <summary>
        /// The routes by item that may supply the receipt at hand.
        /// </summary>
        public Dictionary<string, List<MrpFlowDetail>> MrpFlowDetailDic { get; set; }

        /// <summary>
        /// All routes other than procurement, and the procurement routes, by item.
        /// </summary>
        public Dictionary<string, List<MrpFlowDetail>> RouteFlowDetailDic { get; set; }
        public Dictionary<string, List<MrpFlowDetail>> ProcurementFlowDetailDic { get; set; }

        public BusinessException BusinessException { get; set; }
        public ResourceGroup ResourceGroup { get; set; }
    }
}
