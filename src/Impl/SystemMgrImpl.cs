using System.Linq;
using com.Daldezo.Entity.SYS;

namespace com.Daldezo.Service.Impl
{
    public class SystemMgrImpl : BaseMgr, ISystemMgr
    {
        public IGenericMgr genericMgr { get; set; }

        public string GetCodeDetailDescription(com.Daldezo.CodeMaster.CodeMaster code, int value)
        {
            return GetCodeDetailDescription(code, value.ToString());
        }

        /// <summary>
        /// The description of the value, or the value itself when it has none.
        /// </summary>
        public string GetCodeDetailDescription(com.Daldezo.CodeMaster.CodeMaster code, string value)
        {
            CodeDetail codeDetail = genericMgr.FindAll<CodeDetail>("from CodeDetail where Code = ? and Value = ?", new object[] { code, value }).FirstOrDefault();
            return codeDetail != null ? codeDetail.Description : value;
        }

        /// <summary>
        /// The value is read from the database each time, whether or not isCache is set.
        /// </summary>
        public string GetEntityPreferenceValue(EntityPreference.CodeEnum code, bool isCache)
        {
            return genericMgr.FindById<EntityPreference>((int)code).Value;
        }
    }
}
