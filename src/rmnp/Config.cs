namespace rmnp
{
    /// <summary>
    /// Protocol tunables, read each time they are used. Times are in milliseconds.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Threads reading the socket at once, started by Listen. With more than one, packets of
        /// different channels may reach the callbacks in another order than they arrived.
        /// </summary>
        public static int CfgParallelListenerCount = 1;
        /// <summary>
        /// The highest value GetPing reports.
        /// </summary>
        public static int CfgMaxPing = 2000;
        /// <summary>
        /// Silence after which a connection (or an unanswered connect) times out.
        /// </summary>
        public static long CfgTimeoutThreshold = 5000L;
        /// <summary>
        /// An unacknowledged reliable packet or connect is sent again after this plus the ping.
        /// </summary>
        public static int CfgResendInterval = 100;
        /// <summary>
        /// Each side pings the other this often, which also keeps the connection alive.
        /// </summary>
        public static int CfgKeepAliveInterval = 500;
        /// <summary>
        /// How often the update thread resends, pings and checks timeouts.
        /// </summary>
        public static int CfgUpdateInterval = 20;
    }
}
