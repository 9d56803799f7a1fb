namespace IXTEREN.ApiCommons.Models.Output
{
    /// <summary>
    /// Body of the /hc route: overall status, each check, and the checks not healthy as errors.
    /// </summary>
    public class OutputHealthCheck
    {
        public string Status { get; set; } = string.Empty;
        public List<OutputHealthCheckEntry> Entries { get; set; } = [];
        public List<OutputHealthCheckError> Errors { get; set; } = [];
    }

    public class OutputHealthCheckEntry
    {
        public string Name { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public string? Description { get; set; }
        public Dictionary<string, object>? Data { get; set; }
    }

    public class OutputHealthCheckError
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
    }
}
