/*
 * Calendar day kinds: work, holiday or trial; zero has no name.
 */
namespace com.Daldezo.CodeMaster
{
    public enum HolidayType
    {
        Work = 1,
        Holiday = 2,
        Trial = 3
    }
}
