/*
 * Layouts for displaying a time; TimeOfDay is an alias equal to SecondsMinutesHoursFixed.
 */
namespace BRARETEC.SportTime
{
    public enum TimeFormat
    {
        OnlySeconds,
        SecondsMinutesHoursVariable,
        SecondsMinutesHoursFixed,
        TimeOfDay = SecondsMinutesHoursFixed
    }
}
