namespace com.Daldezo.Entity.SYS
{
    public class EntityPreference
    {
        public enum CodeEnum
        {
            LastShiftTime = 1,
            MrpTaktTime = 2
        }

        public int Id { get; set; }
        public string Value { get; set; }
    }
}
