/*
 * Event data naming the selected hamburger menu entry as a HamburgerMenuItems value.
 */
using X3000ControlCenterServer.Model.Enum;

namespace X3000ControlCenterServer.Model.EventArgs
{
    public class HamburgerMenuSelectedIndexChangedEventArgs : System.EventArgs
    {
        public HamburgerMenuItems Index { get; set; }
    }
}
