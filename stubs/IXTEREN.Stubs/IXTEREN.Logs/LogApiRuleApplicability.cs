// Stand-in for the IXTEREN.Logs package (not served by any registry): only the members this library calls.
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Models;

namespace IXTEREN.Logs.Services;

public sealed record LogApiApplicationContext(string ApplicationId, string SystemName) : ILogApiApplicationContext;

/// <summary>
/// Uma regra com sistemas se aplica quando um deles é o sistema da aplicação.
/// </summary>
public sealed class LogApiRuleApplicabilityEvaluator : ILogApiRuleApplicabilityEvaluator
{
    public bool IsApplicable(LogApiRule rule, ILogApiApplicationContext context) =>
        rule.Sistemas.Contains(context.SystemName, StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// Regras legadas (sem sistemas) se aplicam sempre e são contadas à parte; as demais passam pelo avaliador.
/// </summary>
public sealed class LogApiRuleApplicabilityFilter(ILogApiRuleApplicabilityEvaluator evaluator)
{
    public LogApiRuleApplicabilityResult Filter(IEnumerable<LogApiRule> rules, ILogApiApplicationContext context)
    {
        var regras = rules.ToArray();
        var legadas = regras.Count(regra => regra.Sistemas.Count == 0);
        return new(regras.Where(regra => regra.Sistemas.Count == 0 || evaluator.IsApplicable(regra, context)).ToArray(), legadas);
    }
}
