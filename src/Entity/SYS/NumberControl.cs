namespace com.Daldezo.Entity.SYS
{
    /// <summary>
    /// The last number given under a code.
    /// </summary>
    public class NumberControl
    {
        public string Code { get; set; }
        public int Number { get; set; }
    }
}
