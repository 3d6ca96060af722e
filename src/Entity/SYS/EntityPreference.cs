namespace com.Daldezo.Entity.SYS
{
    /// <summary>
    /// A system setting; its Id is the CodeEnum value it holds.
    /// </summary>
    public class EntityPreference
    {
        public int Id { get; set; }
        public string Value { get; set; }

        public enum CodeEnum
        {
            DecimalLength = 1,
            LastShiftTime = 2,
            MrpTaktTime = 3
        }
    }
}
