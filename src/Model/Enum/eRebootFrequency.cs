/*
 * Three frequencies, Daily, Weekly and Monthly, valued 0 to 2 in that order.
 */
namespace X3000ControlCenterServer.Model.Enum
{
    public enum eRebootFrequency
    {
        Daily,
        Weekly,
        Monthly
    }
}
