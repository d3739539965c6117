namespace Sollavo.ServerHost.Client.Configuration
{
    ///@cond NEVER
    /// <summary>
    /// Stores the network configuration status of this workstation.
    /// </summary>
    /// ///@endcond
    public enum NetworkStatus
    {
        /// <summary>
        /// Specifies a system that is not on a network.
        /// </summary>
        Standalone = 0,

        /// <summary>
        /// Specifies a workstation that is on a network and other machines are hosting data.
        /// </summary>
        WorkstationOnly = 1,

        /// <summary>
        /// Specifies a system that is hosting data and another instance of this software is
        /// hosting a workstation for files unique to the local workstation or data files.
        /// </summary>
        ServerWorkstation = 2,

        /// <summary>
        /// Specifies a network that only has a server and no local files.
        /// </summary>
        ServerOnly = 3
    }
}
