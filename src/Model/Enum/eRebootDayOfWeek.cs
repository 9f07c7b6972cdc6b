/*
 * Seven weekday names in German, Monday first, so Montag is 0 and Sonntag is 6.
 */
namespace X3000ControlCenterServer.Model.Enum
{
    public enum eRebootDayOfWeek
    {
        Montag,
        Dienstag,
        Mittwoch,
        Donnerstag,
        Freitag,
        Samstag,
        Sonntag
    }
}
