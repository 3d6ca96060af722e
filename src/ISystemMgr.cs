/*
 * Declares lookups of a code's detail description, by integer or by string value, and of an entity
 * preference value with a caller-set isThrowIfMissing flag.
 */
using com.Daldezo.Entity.SYS;

namespace com.Daldezo.Service
{
    public interface ISystemMgr
    {
        string GetCodeDetailDescription(com.Daldezo.CodeMaster.CodeMaster code, int value);

        string GetCodeDetailDescription(com.Daldezo.CodeMaster.CodeMaster code, string value);

        string GetEntityPreferenceValue(EntityPreference.CodeEnum code, bool isThrowIfMissing);
    }
}
