namespace IXTEREN.ApiCommons.Models
{
    /// <summary>
    /// Representa o conteúdo de um payload, com seu tamanho original, a indicação de truncamento e o hash SHA-256.
    /// </summary>
    internal sealed record LogApiEventPayloadRequest(string Content, int OriginalLength, bool IsTruncated, string Sha256);
}
