/*
 * Reads code descriptions and entity preferences through genericMgr. A missing record yields a
 * fallback value, a null or a BusinessException.
 */
using System.Linq;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.SYS;

namespace com.Daldezo.Service.Impl
{
    public class SystemMgrImpl : BaseMgr, ISystemMgr
    {
        public IGenericMgr genericMgr { get; set; }

        public string GetCodeDetailDescription(com.Daldezo.CodeMaster.CodeMaster code, int value)
        {
            // The number is formatted as a string and passed to the string overload.
            return GetCodeDetailDescription(code, value.ToString());
        }

        /// <summary>
        /// The description of the value, or the value itself when it has none.
        /// </summary>
        public string GetCodeDetailDescription(com.Daldezo.CodeMaster.CodeMaster code, string value)
        {
            // If several details share code and value, only the first is used.
            CodeDetail codeDetail = genericMgr.FindAll<CodeDetail>("from CodeDetail where Code = ? and Value = ?", new object[] { code, value }).FirstOrDefault();
            return codeDetail != null ? codeDetail.Description : value;
        }

        public string GetEntityPreferenceValue(EntityPreference.CodeEnum code, bool isThrowIfMissing)
        {
            EntityPreference entityPreference = genericMgr.FindById<EntityPreference>((int)code);
            // A missing preference throws only when isThrowIfMissing is set; otherwise null comes
            // back below.
            if (entityPreference == null && isThrowIfMissing)
            {
                throw new BusinessException("没有找到系统参数{0}", code);
            }
            return entityPreference == null ? null : entityPreference.Value;
        }
    }
}
