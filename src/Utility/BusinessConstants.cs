namespace com.Daldezo.Utility
{
    public static class BusinessConstants
    {
        /// <summary>
        /// The section of a manually added run that makes no item.
        /// </summary>
        public const string VIRTUALSECTION = "VIRTUALSECTION";
    }
}
