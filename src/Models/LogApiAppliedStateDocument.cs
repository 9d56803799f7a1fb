namespace IXTEREN.ApiCommons.Models;

/// <summary>
/// Representa o estado aplicado localmente a partir da ultima configuracao publicada.
/// </summary>
/// <param name="ApplicationId">Identificador da API consumidora do snapshot.</param>
/// <param name="InstanceId">Identificador da instancia que aplicou a configuracao.</param>
/// <param name="Scope">Escopo aplicado pela instancia.</param>
/// <param name="AppliedVersion">Versao da configuracao atualmente aplicada.</param>
/// <param name="SnapshotGeneratedAtUtc">Data em UTC em que o snapshot remoto foi gerado.</param>
/// <param name="AppliedAtUtc">Data em UTC em que a versao atual foi aplicada localmente.</param>
/// <param name="LastRefreshAttemptUtc">Data em UTC da ultima tentativa de atualizacao.</param>
/// <param name="LastSuccessfulRefreshUtc">Data em UTC da ultima atualizacao bem-sucedida.</param>
/// <param name="LastFailureAtUtc">Data em UTC da ultima falha registrada.</param>
/// <param name="LastFailure">Mensagem da ultima falha registrada.</param>
internal sealed record LogApiAppliedStateDocument(
    string ApplicationId,
    string InstanceId,
    string Scope,
    string AppliedVersion,
    DateTimeOffset? SnapshotGeneratedAtUtc,
    DateTimeOffset? AppliedAtUtc,
    DateTimeOffset? LastRefreshAttemptUtc,
    DateTimeOffset? LastSuccessfulRefreshUtc,
    DateTimeOffset? LastFailureAtUtc,
    string LastFailure);
