namespace P2P.Common
{
    /// <summary>
    /// Configurations for the system
    /// </summary>
    public class SystemConfig
    {
        /// <summary>
        /// Well know port of P2P center server
        /// </summary>
        public const int SRV_PORT = 2280;
    }
}
