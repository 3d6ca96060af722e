namespace com.Daldezo.CodeMaster
{
    public enum SnapType
    {
        Automatic = 0,
        MrpSnap = 1
    }
}
