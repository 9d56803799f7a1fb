/*
 * Registers the asynchronous Log API persistence pipeline: options, event queue, transient failure
 * detector, exchange sink, processor and a hosted service that runs them. All of these are
 * singletons, so the hosted service, the health check and the capture handlers share one queue and
 * one processor.
 */
using IXTEREN.ApiCommons.Services;
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Models;
using IXTEREN.Logs.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using System;

namespace IXTEREN.ApiCommons.Helpers;

public static class LogApiPersistenceExtensions
{
    public static IServiceCollection AddLogApiPersistence(
        this IServiceCollection services,
        Action<LogApiEventQueueOptions>? configureQueue = null,
        Action<LogApiPersistenceOptions>? configurePersistence = null)
    {
        ArgumentNullException.ThrowIfNull(services);

        // The callbacks run immediately on fresh option instances, at registration time rather
        // than when the options are resolved.
        LogApiEventQueueOptions queueOptions = new();
        configureQueue?.Invoke(queueOptions);

        LogApiPersistenceOptions persistenceOptions = new();
        configurePersistence?.Invoke(persistenceOptions);

        // TryAdd keeps any earlier registration. Calling this method twice therefore leaves the
        // first options and implementations in place and ignores what the second callbacks
        // produced.
        services.TryAddSingleton(queueOptions);
        services.TryAddSingleton(persistenceOptions);
        services.TryAddSingleton<ILogApiEventQueue, LogApiEventQueue>();
        services.TryAddSingleton<ILogApiTransientFailureDetector, LogApiDefaultTransientFailureDetector>();
        services.TryAddSingleton<ILogApiExchangeSink, LegacyLogApiExchangeSink>();
        services.TryAddSingleton<LogApiPersistenceProcessor>();
        // TryAddEnumerable adds this hosted service only once across repeated calls and leaves
        // other hosted services registered.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IHostedService, LogApiPersistenceHostedService>());

        return services;
    }
}
