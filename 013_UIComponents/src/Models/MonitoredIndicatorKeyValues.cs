namespace UIComponents.Models
{
    /// <summary>
    /// Represents the Site Dashboard monitored indicator keys
    /// </summary>
    public class MonitoredIndicatorKeyValues
    {
        #region Members

        /// <summary>
        /// Gets or sets the TX new count.
        /// </summary>
        /// <value>
        /// The TX new count.
        /// </value>
        public int TX_NEW { get; set; }

        /// <summary>
        /// Gets or sets the TX PVLS samples count.
        /// </summary>
        /// <value>
        /// The TX PVLS samples count.
        /// </value>
        public int TX_PVLS_SAMPLES { get; set; }

        /// <summary>
        /// Gets or sets the TX PVLS sample results count.
        /// </summary>
        /// <value>
        /// The TX PVLS sample results count.
        /// </value>
        public int TX_PVLS_SAMPLE_RESULTS { get; set; }

        /// <summary>
        /// Gets or sets the TX PVLS suppressed count.
        /// </summary>
        /// <value>
        /// The TX PVLS suppressed count.
        /// </value>
        public int TX_PVLS_SUPPRESSED { get; set; }

        /// <summary>
        /// Gets or sets the TX PVLS eligible count.
        /// </summary>
        /// <value>
        /// The TX PVLS eligible count.
        /// </value>
        public int TX_PVLS_ELIGIBLE { get; set; }

        #endregion Members
    }
}
