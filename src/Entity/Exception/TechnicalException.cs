namespace com.Daldezo.Entity.Exception
{
    /// <summary>
    /// The call itself is wrong (missing input, broken data), not a business rule.
    /// </summary>
    public class TechnicalException : System.Exception
    {
        public TechnicalException(string message)
            : base(message)
        {
        }
    }
}
