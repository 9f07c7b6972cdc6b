namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Art einer benutzerdefinierten Anwendung
    /// </summary>
    public enum CustomAppType
    {
        Application,
        Service
    }
}
