/*
 * Turns the state of the distributed Log API configuration into a health check result. When the
 * options disable the feature, the check reports healthy at once. Otherwise it looks up an
 * optional rule state provider and an optional rule catalog status from the service provider. It
 * passes them, with the configured scopes and staleness window, to the shared evaluator. The
 * evaluator's data is copied into an ordinal dictionary, catalog fields are added, and the
 * evaluator's status is mapped onto a health check status.
 */
using IXTEREN.ApiCommons.Models;
using IXTEREN.ApiCommons.Models.Options;
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Models;
using IXTEREN.Logs.Services;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXTEREN.ApiCommons.HealthChecks;

public sealed class LogApiConfigurationHealthCheck : IHealthCheck
{
    private readonly IServiceProvider? _serviceProvider;
    private readonly LogApiConfigurationOptions _options;

    public LogApiConfigurationHealthCheck(
        IServiceProvider? serviceProvider = null,
        IOptions<LogApiConfigurationOptions>? options = null)
    {
        _serviceProvider = serviceProvider;
        // Without registered options a default options instance is used, so the check still runs
        // with the default settings instead of failing on null.
        _options = options?.Value ?? new LogApiConfigurationOptions();
    }

    public Task<HealthCheckResult> CheckHealthAsync(
        HealthCheckContext context,
        CancellationToken cancellationToken = default)
    {
        if (!_options.Enabled)
        {
            return Task.FromResult(HealthCheckResult.Healthy(
                "Atualização distribuída de Log API desabilitada."));
        }

        // Both lookups are optional: an unregistered service, or no service provider at all,
        // yields null. A null state provider is still passed to the evaluator.
        ILogApiRuleStateProvider? stateProvider = _serviceProvider?.GetService(typeof(ILogApiRuleStateProvider))
            as ILogApiRuleStateProvider;
        LogApiRuleCatalogStatus? catalog = _serviceProvider?.GetService(typeof(LogApiRuleCatalogStatus))
            as LogApiRuleCatalogStatus;
        // Only the catalog overload receives the application id and the applicable rule keys.
        // StaleAfterSeconds becomes a TimeSpan, so 300 gives a five-minute window.
        LogApiHealthResult result = catalog is null
            ? LogApiConfigurationHealthEvaluator.Evaluate(
                stateProvider,
                _options.Scopes,
                TimeSpan.FromSeconds(_options.StaleAfterSeconds),
                DateTimeOffset.UtcNow)
            : LogApiConfigurationHealthEvaluator.Evaluate(
                stateProvider,
                _options.Scopes,
                TimeSpan.FromSeconds(_options.StaleAfterSeconds),
                DateTimeOffset.UtcNow,
                catalog.ApplicationId,
                catalog.ApplicableRuleKeys);
        // A new dictionary takes the catalog keys without changing the evaluator's own data; a
        // catalog key that matches an evaluator key overwrites it.
        Dictionary<string, object> data = new(result.Data, StringComparer.Ordinal);
        AddRuleCatalogData(data, catalog);

        // Any status other than Healthy or Degraded is reported as Unhealthy.
        HealthCheckResult healthResult = result.Status switch
        {
            LogApiHealthStatus.Healthy => HealthCheckResult.Healthy(result.Description, data),
            LogApiHealthStatus.Degraded => HealthCheckResult.Degraded(result.Description, data: data),
            _ => HealthCheckResult.Unhealthy(result.Description, data: data),
        };

        return Task.FromResult(healthResult);
    }

    private static void AddRuleCatalogData(
        Dictionary<string, object> data,
        LogApiRuleCatalogStatus? catalog)
    {
        // Without a registered catalog no catalog fields are added, and the result carries only
        // the evaluator's data.
        if (catalog is null)
        {
            return;
        }

        data["catalog.application"] = catalog.ApplicationId;
        data["catalog.system"] = catalog.SystemName;
        data["catalog.declared"] = catalog.DeclaredRuleKeys.Count;
        data["catalog.applicable"] = catalog.ApplicableRuleKeys.Count;
        data["catalog.legacy"] = catalog.LegacyRuleCount;
        // The keys are joined with commas: keys A and B give "A,B", and an empty key list gives an
        // empty string.
        data["catalog.rules"] = string.Join(",", catalog.ApplicableRuleKeys);
    }
}
