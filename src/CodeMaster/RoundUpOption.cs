namespace com.Daldezo.CodeMaster
{
    /// <summary>
    /// Values start at 1, so an unset RoundUpOption holds 0, which names no member.
    /// </summary>
    public enum RoundUpOption
    {
        ToUp = 1,
        ToDown = 2
    }
}
