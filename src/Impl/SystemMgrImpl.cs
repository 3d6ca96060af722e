using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.SYS;

namespace com.Daldezo.Service.Impl
{
    public class SystemMgrImpl : BaseMgr, ISystemMgr
    {
        public IGenericMgr genericMgr { get; set; }

        public string GetEntityPreferenceValue(EntityPreference.CodeEnum code, bool isThrowIfMissing)
        {
            EntityPreference entityPreference = genericMgr.FindById<EntityPreference>((int)code);
            if (entityPreference == null && isThrowIfMissing)
            {
                throw new BusinessException("没有找到系统参数{0}", code);
            }
            return entityPreference == null ? null : entityPreference.Value;
        }
    }
}
