/*
 * Holds the settings bound from the LogApiConfiguration section, with defaults for the refresh,
 * jitter, staleness and timeout intervals in seconds.
 */
namespace IXTEREN.ApiCommons.Models.Options
{
    public sealed class LogApiConfigurationOptions
    {
        public const string SectionName = "LogApiConfiguration";

        public bool Enabled { get; set; }
        public string ControlPlaneUrl { get; set; } = string.Empty;
        public string ApiKey { get; set; } = string.Empty;
        public string ApplicationId { get; set; } = string.Empty;
        public string InstanceId { get; set; } = string.Empty;
        public string[] Scopes { get; set; } = [];
        public int RefreshIntervalSeconds { get; set; } = 15;
        public int JitterMaxSeconds { get; set; } = 3;
        public int StaleAfterSeconds { get; set; } = 60;
        public int RequestTimeoutSeconds { get; set; } = 10;
        public string SnapshotCacheDirectory { get; set; } = string.Empty;

        /// <summary>
        /// A blank InstanceId falls back to machine name and process id, e.g. "web01:4321"; any
        /// other value is returned trimmed.
        /// </summary>
        internal string ResolveInstanceId() =>
            string.IsNullOrWhiteSpace(InstanceId)
                ? $"{Environment.MachineName}:{Environment.ProcessId}"
                : InstanceId.Trim();
    }
}
