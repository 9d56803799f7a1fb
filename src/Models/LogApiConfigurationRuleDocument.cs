namespace IXTEREN.ApiCommons.Models;

/// <summary>
/// Representa uma regra publicada de log de API ou de log de requisicao.
/// </summary>
/// <param name="ApplicationId">Identificador da API ou aplicacao dona da regra.</param>
/// <param name="RuleKey">Chave normalizada da regra configurada.</param>
/// <param name="Level">Nivel minimo de log configurado para a regra.</param>
internal sealed record LogApiConfigurationRuleDocument(
    string ApplicationId,
    string RuleKey,
    int Level);
