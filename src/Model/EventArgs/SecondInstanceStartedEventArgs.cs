namespace X3000ControlCenterServer.Model.EventArgs
{
    /// <summary>
    /// Argumente eines zweiten Programmstarts, die an die laufende Instanz übergeben wurden.
    /// </summary>
    public class SecondInstanceStartedEventArgs : System.EventArgs
    {
        public string[] Args { get; set; }
    }
}
