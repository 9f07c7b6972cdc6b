namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Ein weiterer Rechner, dessen Module über start{ModulName}{WsNr}.bew gestartet werden.
    /// </summary>
    public class MachineItem
    {
        public string MachineName { get; set; }
    }
}
