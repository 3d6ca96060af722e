namespace com.Daldezo.Entity.PRD
{
    public class ShiftDetail
    {
        public int Id { get; set; }
        public string Shift { get; set; }

        /// <summary>
        /// Times of day "HH:mm"; a shift that ends at or before its start ends the next day.
        /// </summary>
        public string StartTime { get; set; }
        public string EndTime { get; set; }

        /// <summary>
        /// The line that works the shift; none: every line.
        /// </summary>
        public string Flow { get; set; }
        public bool IsActive { get; set; }
    }
}
