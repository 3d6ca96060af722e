/*
 * Machine kind, Model or Product; zero has no name.
 */
namespace com.Daldezo.CodeMaster
{
    public enum MachineType
    {
        Model = 1,
        Product = 2
    }
}
