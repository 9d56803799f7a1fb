/*
 * Holds the declared and applicable rule keys and a legacy rule count for one application and
 * system; every value is stored exactly as passed, with no validation.
 */
namespace IXTEREN.ApiCommons.Models;

public sealed class LogApiRuleCatalogStatus(
    string applicationId,
    string systemName,
    IReadOnlyList<string> declaredRuleKeys,
    IReadOnlyList<string> applicableRuleKeys,
    int legacyRuleCount)
{
    public string ApplicationId { get; } = applicationId;
    public string SystemName { get; } = systemName;
    public IReadOnlyList<string> DeclaredRuleKeys { get; } = declaredRuleKeys;
    public IReadOnlyList<string> ApplicableRuleKeys { get; } = applicableRuleKeys;
    public int LegacyRuleCount { get; } = legacyRuleCount;
}
