using com.Daldezo.Entity.ORD;

namespace com.Daldezo.Service
{
    public interface IIpMgr
    {
        /// <summary>
        /// Closes the notice when none of its lines is open any more.
        /// </summary>
        void TryCloseIp(IpMaster ipMaster);
    }
}
