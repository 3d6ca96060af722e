/*
 * Role of a unit in a repack; UnPack is 0 and so the default.
 */
namespace com.Daldezo.CodeMaster
{
    public enum RePackType
    {
        UnPack = 0,
        Pack = 1
    }
}
