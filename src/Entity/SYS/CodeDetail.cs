namespace com.Daldezo.Entity.SYS
{
    /// <summary>
    /// The description of one value of a code master kind.
    /// </summary>
    public class CodeDetail
    {
        public int Id { get; set; }
        public com.Daldezo.CodeMaster.CodeMaster Code { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }
}
