namespace Sollavo.ServerHost.Client
{
    ///@cond NEVER
    /// <summary>
    /// Represents server status information.
    /// </summary>
    ///@endcond
    public enum ServerStatus
    {
        /// <summary>
        /// The server is online and all is well with the system.
        /// </summary>
        OK = 0,

        /// <summary>
        /// The server is working but the database has no documents in it.
        /// </summary>
        DataMissing = 1
    }
}
