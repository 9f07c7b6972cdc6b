namespace X3000ControlCenterServer.Model.Enum
{
    /// <summary>
    /// Die Seiten des Hamburger-Menüs in Menüreihenfolge (Index in HamburgerMenuIconItemCollection).
    /// </summary>
    public enum HamburgerMenuItems
    {
        Dashboard,
        Extras,
        Settings,
        X3000Update,
        Information
    }
}
