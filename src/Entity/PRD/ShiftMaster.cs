namespace com.Daldezo.Entity.PRD
{
    /// <summary>
    /// A shift, by its code; its times are those of the ShiftDetail of that shift.
    /// </summary>
    public class ShiftMaster
    {
        public string Code { get; set; }
    }
}
