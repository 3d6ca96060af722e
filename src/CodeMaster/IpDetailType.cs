/*
 * Marks an IP detail as a normal line or a gap line.
 */
namespace com.Daldezo.CodeMaster
{
    public enum IpDetailType
    {
        Normal = 0,
        Gap = 1
    }
}
