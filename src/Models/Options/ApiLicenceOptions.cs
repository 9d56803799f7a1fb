namespace IXTEREN.ApiCommons.Models.Options
{
    public sealed class ApiLicenceOptions
    {
        /// <summary>
        /// Cliente esperado no token de licença.
        /// </summary>
        public string ExpectedClient { get; init; } = string.Empty;

        /// <summary>
        /// Produto esperado no token de licença.
        /// </summary>
        public string ExpectedProduct { get; init; } = string.Empty;

        /// <summary>
        /// Marks a development build; how it combines with ValidateInDebug is decided by the
        /// licence check that reads these options.
        /// </summary>
        public bool DevelopmentBuild { get; init; }

        public bool ValidateInDebug { get; init; }
    }
}
