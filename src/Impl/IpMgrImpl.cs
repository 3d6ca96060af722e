using System;
using Castle.Services.Transaction;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.ORD;

namespace com.Daldezo.Service.Impl
{
    [Transactional]
    public class IpMgrImpl : BaseMgr, IIpMgr
    {
        public IGenericMgr genericMgr { get; set; }

        [Transaction(TransactionMode.Requires)]
        public void TryCloseIp(IpMaster ipMaster)
        {
            genericMgr.FlushSession();
            long openCount = genericMgr.FindAll<long>("select count(*) from IpDetail where IpNo = ? and IsClose = ?", new object[] { ipMaster.IpNo, false })[0];
            if (openCount == 0)
            {
                User user = SecurityContextHolder.Get();
                ipMaster.Status = IpStatus.Closed;
                ipMaster.CloseDate = DateTime.Now;
                ipMaster.CloseUserId = user.Id;
                ipMaster.CloseUserName = user.FullName;
                genericMgr.Update(ipMaster);
            }
        }
    }
}
