// Stand-in for the IXTEREN.Logs package (not served by any registry): only the members this library calls.
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Models;

namespace IXTEREN.Logs.Services;

public static class LogApiConfigurationHealthEvaluator
{
    /// <summary>
    /// Unhealthy sem provedor ou com algum escopo nunca aplicado; Degraded quando um escopo foi aplicado
    /// há mais de staleAfter ou quando falta nos snapshots alguma regra aplicável da aplicação; senão
    /// Healthy.
    /// </summary>
    public static LogApiHealthResult Evaluate(
        ILogApiRuleStateProvider? stateProvider,
        IReadOnlyCollection<string> scopes,
        TimeSpan staleAfter,
        DateTimeOffset nowUtc,
        string? applicationId = null,
        IReadOnlyCollection<string>? applicableRuleKeys = null)
    {
        var data = new Dictionary<string, object>(StringComparer.Ordinal) { ["scopes"] = string.Join(",", scopes) };
        if (stateProvider is null)
        {
            return new(LogApiHealthStatus.Unhealthy, "Provedor de estado das regras de Log API não registrado.", data);
        }

        var estados = scopes.Select(escopo => (Escopo: escopo, Status: stateProvider.GetStatus(escopo))).ToArray();
        var naoAplicados = estados.Where(estado => estado.Status?.Snapshot is null).Select(estado => estado.Escopo).ToArray();
        var aplicados = estados.Where(estado => estado.Status?.Snapshot is not null).Select(estado => estado.Status!).ToArray();
        foreach (var item in aplicados)
        {
            data[$"scope.{item.Scope}.version"] = item.Snapshot!.Version;
            data[$"scope.{item.Scope}.appliedAtUtc"] = item.AppliedAtUtc?.ToString("O") ?? string.Empty;
            data[$"scope.{item.Scope}.lastFailure"] = item.LastFailure ?? string.Empty;
        }

        if (scopes.Count == 0 || naoAplicados.Length > 0)
        {
            return new(LogApiHealthStatus.Unhealthy, "Configuração de Log API nunca aplicada: " + string.Join(",", naoAplicados) + '.', data);
        }

        var desatualizados = aplicados.Where(item => item.AppliedAtUtc is null || nowUtc - item.AppliedAtUtc > staleAfter).Select(item => item.Scope).ToArray();
        var regras = aplicados.SelectMany(item => item.Snapshot!.Rules)
            .Where(regra => string.Equals(regra.ApplicationId, applicationId, StringComparison.OrdinalIgnoreCase))
            .Select(regra => regra.RuleKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var ausentes = applicationId is null ? [] : (applicableRuleKeys ?? []).Where(chave => !regras.Contains(chave)).ToArray();
        data["rules.missing"] = string.Join(",", ausentes);

        if (desatualizados.Length > 0 || ausentes.Length > 0)
        {
            var problemas = new List<string>();
            if (desatualizados.Length > 0) problemas.Add("desatualizada em " + string.Join(",", desatualizados));
            if (ausentes.Length > 0) problemas.Add("regras ausentes " + string.Join(",", ausentes));
            return new(LogApiHealthStatus.Degraded, "Configuração de Log API " + string.Join("; ", problemas) + '.', data);
        }

        return new(LogApiHealthStatus.Healthy, "Configuração de Log API aplicada e atual.", data);
    }
}
