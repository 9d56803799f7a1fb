namespace IXTEREN.ApiCommons.Models.Options;

/// <summary>
/// Capture settings for one application and scope; ApplicationId and Scope must be set when the
/// options are built.
/// </summary>
public sealed class LogApiHttpCaptureOptions
{
    /// <summary>
    /// Limite padrão de 256 KB para o corpo capturado de request/response.
    /// </summary>
    public const int DefaultMaximumBodyBytes = 262_144;

    public required string ApplicationId { get; init; }

    public required string Scope { get; init; }

    /// <summary>
    /// Byte cap for captured request or response bodies; defaults to 262,144 (256 KB).
    /// </summary>
    public int MaximumBodyBytes { get; init; } = DefaultMaximumBodyBytes;
}
