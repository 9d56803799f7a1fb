namespace IXTEREN.ApiCommons.Models;

/// <summary>
/// Representa metadados de auditoria associados a um endpoint.
/// </summary>
public sealed class LogApiEndpointMetadata
{
    /// <summary>
    /// Inicializa os metadados de auditoria do endpoint.
    /// </summary>
    /// <param name="ruleKey">Regra configurada que autoriza o registro do evento.</param>
    /// <param name="responseBinaryProperties">Propriedades da resposta que contem binarios.</param>
    public LogApiEndpointMetadata(
        string ruleKey,
        IEnumerable<string>? responseBinaryProperties = null)
    {
        // Blank or whitespace-only keys are rejected at construction, so every metadata instance
        // carries a usable rule key; the accepted value is stored untrimmed.
        RuleKey = string.IsNullOrWhiteSpace(ruleKey)
            ? throw new ArgumentException("A chave da regra deve ser informada.", nameof(ruleKey))
            : ruleKey;
        // Null means no binary properties. Blank names are dropped, the rest trimmed, and
        // duplicates removed ignoring case, so " Foto" and "foto" keep only the first seen, as
        // "Foto".
        ResponseBinaryProperties = (responseBinaryProperties ?? [])
            .Where(property => !string.IsNullOrWhiteSpace(property))
            .Select(property => property.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Regra configurada que autoriza o registro do evento.
    /// </summary>
    public string RuleKey { get; }

    /// <summary>
    /// Propriedades da resposta que devem ter bytes deslocados e persistidos em campos binarios.
    /// </summary>
    public IReadOnlyCollection<string> ResponseBinaryProperties { get; }
}
