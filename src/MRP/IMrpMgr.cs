using System;
using System.Collections.Generic;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.TRANS;

namespace com.Daldezo.Service.MRP
{
    public interface IMrpMgr
    {
        void GenMrpSnapShot(DateTime snapTime, User user, bool isRelease, SnapType snapType);

        void GenMachineInstance(DateTime snapTime, IList<MrpFlowDetail> mrpFlowDetails);

        IList<InventoryBalance> SnapLocationDetail(DateTime snapTime);
    }
}
