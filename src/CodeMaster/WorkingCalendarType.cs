/*
 * Calendar day kind, Work or Rest; zero has no name.
 */
namespace com.Daldezo.CodeMaster
{
    public enum WorkingCalendarType
    {
        Work = 1,
        Rest = 2
    }
}
