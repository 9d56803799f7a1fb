// Stand-in for the IXTEREN.Logs control plane's rule state (not served by any registry): instead of the
// distributed refresh, it applies one snapshot JSON file per scope (<folder>/<scope>.json), read again
// when the last read is older than the refresh interval.
using System.Text.Json;
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Models;

namespace IXTEREN.Logs.Services;

public sealed class LogApiSnapshotRuleStateProvider(string folder, string applicationId, IEnumerable<string> scopes, TimeSpan refreshInterval)
    : ILogApiRuleStateProvider
{
    private readonly string[] _escopos = scopes.ToArray();
    private readonly Dictionary<string, (LogApiConfigurationStatus Status, DateTimeOffset LidoEm)> _estados = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Habilitada quando algum escopo aplicado tem a regra habilitada para esta aplicação.
    /// </summary>
    public bool IsRuleEnabled(string ruleKey) =>
        _escopos.Select(GetStatus).Any(status => status?.Snapshot?.Rules.Any(regra => regra.Enabled &&
            string.Equals(regra.ApplicationId, applicationId, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(regra.RuleKey, ruleKey, StringComparison.OrdinalIgnoreCase)) == true);

    /// <summary>
    /// Um arquivo ausente ou inválido mantém o snapshot aplicado antes e registra a falha.
    /// </summary>
    public LogApiConfigurationStatus? GetStatus(string scope)
    {
        lock (_estados)
        {
            var agora = DateTimeOffset.UtcNow;
            var anterior = _estados.GetValueOrDefault(scope);
            if (anterior.Status is not null && agora - anterior.LidoEm < refreshInterval)
            {
                return anterior.Status;
            }

            LogApiConfigurationStatus status;
            try
            {
                var snapshot = JsonSerializer.Deserialize<LogApiConfigurationSnapshot>(File.ReadAllText(Path.Combine(folder, scope + ".json")))
                    ?? throw new JsonException("Snapshot vazio.");
                status = new(scope, snapshot, agora, null);
            }
            catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
            {
                status = new(scope, anterior.Status?.Snapshot, anterior.Status?.AppliedAtUtc, ex.Message);
            }

            _estados[scope] = (status, agora);
            return status;
        }
    }
}
