namespace com.Daldezo.CodeMaster
{
    /// <summary>
    /// The kinds of code master whose values CodeDetail describes.
    /// </summary>
    public enum CodeMaster
    {
        OrderStatus = 0
    }
}
