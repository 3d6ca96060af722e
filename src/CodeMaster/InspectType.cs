/*
 * Inspection type code used by InspectMaster.Type; QM is 1, zero unnamed.
 */
namespace com.Daldezo.CodeMaster
{
    public enum InspectType
    {
        QM = 1
    }
}
