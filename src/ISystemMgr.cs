using com.Daldezo.Entity.SYS;

namespace com.Daldezo.Service
{
    public interface ISystemMgr
    {
        /// <summary>
        /// The value of a preference; a missing one is an error when isThrowIfMissing, else null.
        /// </summary>
        string GetEntityPreferenceValue(EntityPreference.CodeEnum code, bool isThrowIfMissing);
    }
}
