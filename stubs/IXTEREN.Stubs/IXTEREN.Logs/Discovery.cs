// Stand-in for the IXTEREN.Logs package (not served by any registry): only the members this library calls.
using System.Reflection;
using IXTEREN.Logs.Models;

namespace IXTEREN.Logs.Discovery;

/// <summary>
/// Declara no assembly uma regra de Log API e os sistemas a que ela se aplica (nenhum: regra legada).
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class LogApiRuleAttribute(string key, params string[] sistemas) : Attribute
{
    public string Key { get; } = key;
    public string[] Sistemas { get; } = sistemas;
}

public static class LogApiRuleDiscovery
{
    /// <summary>
    /// Uma regra por chave, sem diferenciar maiúsculas; vale a primeira declaração.
    /// </summary>
    public static IReadOnlyList<LogApiRule> Discover(Assembly assembly) =>
        assembly.GetCustomAttributes<LogApiRuleAttribute>()
            .Select(atributo => new LogApiRule(atributo.Key, atributo.Sistemas))
            .DistinctBy(regra => regra.Key, StringComparer.OrdinalIgnoreCase)
            .ToArray();
}
