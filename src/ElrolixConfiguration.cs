namespace Elrolix
{
    /// <summary>
    /// Optional network settings for CDN downloads, set by the game before Controller.Init. While
    /// Instance is null the same defaults apply (10 s, 3 attempts) with the built-in mirrors.
    /// </summary>
    public class ElrolixConfiguration
    {
        public static ElrolixConfiguration Instance { get; set; }

        /// <summary>
        /// Seconds per attempt; clamped to 5-30 when used.
        /// </summary>
        public int Timeout { get; set; } = 10;

        /// <summary>
        /// Attempts per mirror; clamped to 1-5 when used.
        /// </summary>
        public int Retries { get; set; } = 3;

        /// <summary>
        /// When true, Url replaces the whole list of CDN mirrors.
        /// </summary>
        public bool UseCustomCDN { get; set; }

        public string Url { get; set; }
    }
}
