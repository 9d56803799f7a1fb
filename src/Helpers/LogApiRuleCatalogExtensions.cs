/*
 * Registers a singleton status that records which Log API rules an assembly declares and which of
 * them apply to the current application. The status is built when it is first resolved. Rules are
 * discovered in the assembly, filtered against the application context by the registered
 * applicability evaluator, and reduced to key arrays plus a legacy rule count.
 */
using IXTEREN.ApiCommons.Models;
using IXTEREN.Logs.Discovery;
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using System.Linq;
using System.Reflection;

namespace IXTEREN.ApiCommons.Helpers;

public static class LogApiRuleCatalogExtensions
{
    public static IServiceCollection AddLogApiRuleCatalog(
        this IServiceCollection services,
        Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(assembly);

        // TryAddSingleton keeps any existing registration, so only the first assembly passed takes
        // effect. The application context and the evaluator must be registered by the time the
        // status is first resolved, or resolution throws.
        services.TryAddSingleton(serviceProvider =>
        {
            ILogApiApplicationContext context = serviceProvider.GetRequiredService<ILogApiApplicationContext>();
            ILogApiRuleApplicabilityEvaluator evaluator = serviceProvider.GetRequiredService<ILogApiRuleApplicabilityEvaluator>();
            // Discovery and filtering run once per container, inside this factory. The keys are
            // copied into arrays, so the status does not enumerate the discovery results again.
            var declaredRules = LogApiRuleDiscovery.Discover(assembly);
            var filterResult = new LogApiRuleApplicabilityFilter(evaluator).Filter(declaredRules, context);
            return new LogApiRuleCatalogStatus(
                context.ApplicationId,
                context.SystemName,
                declaredRules.Select(rule => rule.Key).ToArray(),
                filterResult.ApplicableRules.Select(rule => rule.Key).ToArray(),
                filterResult.LegacyRuleCount);
        });

        return services;
    }
}
